/*
 * Decodes a port byte stream into 15-byte connection responses and 5-byte remote packets, and
 * sends 3-byte commands back. The constructor registers DataReceivedHandler with the port, and
 * received bytes go one at a time through newByte. newByte classifies the first buffered byte by
 * its top bits, collects a full packet and checks its XOR byte. Through packetFinished it raises
 * AnswerReceived or ProgrammingConfirmation, or else raises ConnectionResponseReceived or
 * ErrorReceived. The buffer and index persist across chunks, and SendCommand is the only writer,
 * holding a lock while it waits.
 */
using System;
using CommonLib;
using CommonLib.SyretiaSerialProtocol;
using log4net;

namespace RemoteService.Model.T02.Protocol
{
    public class ProtocolEngineT02 : IProtocolEngineT02
    {
        private const int bufferSize = 100;
        private const int remotePacketLength = 5;
        private const int connectionPacketLength = 15;

        private const byte connectedResponseByte = 0x78;

        private static ILog log = LogManager.GetLogger(typeof(Engine));
        
        public ICommunicationPort Port { get; private set; }
        /// <summary>
        /// Taken only by SendCommand, so sends never overlap.
        /// </summary>
        private object receiverDriverLockObject = new object();

        public event T02AnswerHandler AnswerReceived;
        public event T02ConnectionResponseHandler ConnectionResponseReceived;
        public event T02ErrorPacketReceivedHandler ErrorReceived;

        public event T02ProgrammingConfirmationHander ProgrammingConfirmation;

        private void onProgrammingConfirmation(int id)
        {
            if (ProgrammingConfirmation != null)
                ProgrammingConfirmation(id);
        }

        private void onAnswerReceived(int remoteID, byte questionNumber, byte answer)
        {
            if (AnswerReceived != null)
                AnswerReceived(remoteID, questionNumber, answer);
        }

        private void onConnectionResponseReceived()
        {
            if (ConnectionResponseReceived != null)
                ConnectionResponseReceived();
        }

        private void onErrorReceived(byte[] array, int size, T02PacketErrorType errorType)
        {
            if (ErrorReceived != null)
                ErrorReceived(array, size, errorType);
        }

        /// <summary>
        /// Initializes a new instance of the ProtocolEngineT02 class.
        /// </summary>
        public ProtocolEngineT02(ICommunicationPort port)
        {
            Port = port;
            Port.Handler = DataReceivedHandler;
            buffer = new byte[bufferSize];
        }

        public void SendCommand(byte b0, byte b1)
        {
            // exor bytes
            byte b2 = (byte)(b0 ^ b1);
            // The third byte is the XOR of the first two; e.g. 0x12 and 0x34 send 0x12 0x34 0x26.
            byte[] array = new byte[3] { b0, b1, b2 };
            lock (receiverDriverLockObject)
            {
                Port.SendData(array, array.Length);
                // The 400 ms sleep runs inside the lock, so concurrent callers are spaced at least
                // that far apart.
                System.Threading.Thread.Sleep(400);
            }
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

        private static bool isProgrammingPacketStartByte(byte b)
        {
            // Top three bits 010, i.e. bytes 0x40 to 0x5F.
            return (b & 0xE0) == 0x40;
        }

        private static bool isAnswerPacketStartByte(byte b)
        {
            // Top three bits 000, i.e. bytes 0x00 to 0x1F; 0x78 matches neither pattern.
            return (b & 0xE0) == 0x00;
        }

        private static bool isRemotePacketStartByte(byte b)
        {
            return isProgrammingPacketStartByte(b) || isAnswerPacketStartByte(b);
        }

        private static bool isConnectionResponseStartByte(byte b)
        {
            return b == connectedResponseByte;
        }

        private static bool isPacketStartByte(byte b)
        {
            return isConnectionResponseStartByte(b) || isRemotePacketStartByte(b);
        }

        private void newByte(byte b)
        {
            if (bufferIndex >= bufferSize)
            {
                // This is reached when the first buffered byte matches no start pattern: such
                // bytes pile up until a start byte arrives or 100 are held.
                onErrorReceived(buffer, bufferIndex, T02PacketErrorType.PacketTooLong);
                bufferIndex = 0;
            }

            if (isPacketStartByte(b))
            {
                // A start byte arriving during a remote packet or unrecognized bytes reports them
                // as incomplete and begins anew, while a buffered connection response keeps
                // absorbing bytes of any value; so a remote packet completes only if bytes 1 to 4
                // match no start pattern.
                if (bufferIndex != 0)
                {
                    if (!isConnectionResponseStartByte(buffer[0]))
                    {
                        onErrorReceived(buffer, bufferIndex, T02PacketErrorType.IncompletePacket);
                        bufferIndex = 0;
                    }
                }
            }

            buffer[bufferIndex++] = b;
            // buffer beginning detected and is still preprogrammed as connection packet?
            if (isConnectionResponseStartByte(buffer[0]) && bufferIndex >= connectionPacketLength)
            {
                // The 15 bytes of a connection response are only counted, not inspected, before
                // the event is raised.
                onConnectionResponseReceived();
                bufferIndex = 0;
            }
            else if (isRemotePacketStartByte(buffer[0]) && bufferIndex >= remotePacketLength)
            {
                if (checkPacketCrc())
                {
                    packetFinished();
                }
                else
                {
                    onErrorReceived(buffer, bufferIndex, T02PacketErrorType.CrcError);
                }
                // The index resets after every 5-byte remote packet, whether its check byte passed
                // or not.
                bufferIndex = 0;
            }

        }

        private void packetFinished()
        {
            if (isAnswerPacketStartByte(buffer[0]))
            {
                // E.g. 0x01 0x85 0x85 0x83 0x82 passes, since 0x01 ^ 0x85 ^ 0x83 ^ 0x82 = 0x85,
                // and yields remote 133, question 3, answer 2.
                onAnswerReceived(getRemoteNumber(), getQuestionNumber(), getAnswer());
            }
            else if (isProgrammingPacketStartByte(buffer[0]))
            {
                onProgrammingConfirmation(getRemoteNumber());
            }
            else
            {
                onErrorReceived(buffer, bufferIndex, T02PacketErrorType.UnknownPacket);
                log.ErrorFormat("Unsupported packet received: {0}", ArrayUtils.ArrayToHexString(buffer, bufferIndex, ", "));
            }
        }

        private void assertRemotePacketLength()
        {
            // Guards the field readers; newByte calls them only after five bytes are held.
            if (bufferIndex < remotePacketLength)
                throw new Exception("wrong remote packet length");
        }

        private bool checkPacketCrc()
        {
            assertRemotePacketLength();
            // Byte 2 is the check byte and must equal the XOR of the other four.
            return (byte)(buffer[0] ^ buffer[1] ^ buffer[3] ^ buffer[4]) == buffer[2];
        }

        private int getRemoteNumber()
        {
            assertRemotePacketLength();
            // Five bits from byte 0 are shifted by 7 above the low 7 bits of byte 1. For example,
            // 0x01 followed by 0x05 gives 133.
            return ((buffer[0] & 31) * 128) + (buffer[1] & 127);
        }

        private byte getQuestionNumber()
        {
            assertRemotePacketLength();
            // The high bit of the question and answer bytes is dropped, leaving values 0 to 127.
            return (byte)(buffer[3] & 0x7F);
        }

        private byte getAnswer()
        {
            assertRemotePacketLength();
            return (byte)(buffer[4] & 0x7F);
        }
    }
}
