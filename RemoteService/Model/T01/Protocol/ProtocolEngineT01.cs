/*
 * Decodes a byte stream from a communication port into six-byte remote answer packets. The
 * constructor installs DataReceivedHandler as the port's handler, and each received chunk is fed
 * byte by byte into newByte. newByte syncs on two 0xFF bytes, checks the complement check bytes
 * and passes a good frame to packetFinished. packetFinished raises DataReceived with the remote
 * number and answer bits, while bad input goes to ErrorReceived. The buffer and its index persist
 * between chunks, so one packet may span several calls.
 */
using System;
using CommonLib.SyretiaSerialProtocol;
using log4net;

namespace RemoteService.Model.T01.Protocol
{
    public class ProtocolEngineT01
    {
        private const int bufferSize = 100;
        private const int remotePacketLength = 6;

        public event T01AnswerHandler DataReceived;
        public event T01ErrorPacketReceivedHandler ErrorReceived;

        public ICommunicationPort Port { get; private set; }

        /// <summary>
        /// Initializes a new instance of the PortReceiver class.
        /// </summary>
        public ProtocolEngineT01(ICommunicationPort port)
        {
            Port = port;
            Port.Handler = DataReceivedHandler;

            buffer = new byte[bufferSize];
        }

        private byte[] buffer;
        private int bufferIndex;

        private void DataReceivedHandler(byte[] array, int size)
        {
            for (int i = 0; i < size; i++)
            {
                newByte(array[i]);
            }
        }

        private static bool checkCrcBytes(byte byte1, byte byte2)
        {
            // Check bytes are bitwise complements; e.g. 0x2A pairs with 0xD5, since 255 - 0xD5 =
            // 0x2A.
            return byte1 == (255 - byte2);
        }

        private static bool isCrcCorrect(byte[] packet)
        {
            if (packet.Length < remotePacketLength)
                throw new NotImplementedException("array should be at least 6 bytes long");

            // Frame layout is FF FF, remote byte, its complement, data byte, its complement.
            return checkCrcBytes(packet[2], packet[3]) && checkCrcBytes(packet[4], packet[5]);
        }

        private void newByte(byte b)
        {
            if (bufferIndex >= bufferSize)
            {
                onErrorReceived(buffer, bufferIndex, T01PacketErrorType.PacketTooLong);
                bufferIndex = 0;
            }

            // packet detection
            if (bufferIndex < 2 && b != 0xFF)
            {
                // Until two 0xFF sync bytes are buffered, any other byte discards what was
                // gathered, so noise before a packet is dropped without an error.
                bufferIndex = 0;
                return;
            }

            // A 0xFF arriving as the fifth or sixth byte starts a new frame and reports the
            // partial one as incomplete; at positions 2 and 3 a 0xFF is kept as data.
            if (b == 0xFF && bufferIndex > 3)
            {
                onErrorReceived(buffer, bufferIndex, T01PacketErrorType.IncompletePacket);
                bufferIndex = 0;
            }

            buffer[bufferIndex++] = b;

            // packet detection
            if (bufferIndex >= remotePacketLength)
            {
                // packet detected
                if (buffer[0] == 0xFF && buffer[1] == 0xFF)
                {
                    if (isCrcCorrect(buffer))
                    {
                        packetFinished();
                    }
                    else
                    {
                        onErrorReceived(buffer, bufferIndex, T01PacketErrorType.CrcError);
                    }
                }
                // unknown packet type received
                else
                {
                    onErrorReceived(buffer, bufferIndex, T01PacketErrorType.UnknownPacket);
                }
                // Every six-byte frame resets the index, whether it was accepted or reported, so
                // syncing restarts with the next byte.
                bufferIndex = 0;
            }
        }

        private void onErrorReceived(byte[] array, int size, T01PacketErrorType errorType)
        {
            if (ErrorReceived != null)
                ErrorReceived(array, size, errorType);
        }

        private void packetFinished()
        {
            byte remoteByte = buffer[2];
            byte dataByte = buffer[4];
            // The top two bits of the data byte extend the remote byte to ten bits; e.g. data 0x41
            // with remote 0x2A gives (1 << 8) | 42 = 298 and answer bits 0x01.
            int remoteNumber = (((dataByte >> 6) & 3) << 8) | remoteByte;
            int remoteAnswers = dataByte & 0x3F;

            // Ten bits reach 1023, so numbers 1000 to 1023 are reported instead of delivered.
            if (remoteNumber > 999)
            {
                onErrorReceived(buffer, bufferIndex, T01PacketErrorType.WrongRemoteNumber);
                return;
            }

            // An answer field of zero is reported as WrongRemoteData rather than raising
            // DataReceived.
            if (remoteAnswers == 0)
            {
                onErrorReceived(buffer, bufferIndex, T01PacketErrorType.WrongRemoteData);
                return;
            }

            DataReceived(remoteNumber, remoteAnswers);
        }
    }
}
