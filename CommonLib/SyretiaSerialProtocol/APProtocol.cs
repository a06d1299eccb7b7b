using System;
using System.Collections.Generic;

namespace CommonLib.SyretiaSerialProtocol
{
    /// <summary>
    /// The APProtocol is a stream / socket based packet framing used within Syretia systems, e.g. over
    /// a serial connection (RS-232, USB virtual COM).
    /// 
    /// The CrcProtocol within Syretia systems is used primarily to ensure that there is no data corruption over the 
    /// stream. Furthermore it tolerates trash data in the stream and removes it internally. Trash data is reported
    /// through the ErrorIndicator delegate.
    /// </summary>
    public class APProtocol
    {

        /// <summary>
        /// Standard delegate for a byte array sent to protocol reader.
        /// </summary>
        public delegate void PacketReceived(byte[] packet, int size);
        /// <summary>
        /// Bad CRC and other general errors are reported to the ErrorIndicator delegate.
        /// For debugging purposes we recommend setting this delegate on construction, so bad packets can
        /// be logged.
        /// </summary>
        public delegate void ErrorIndicator(ProtocolError error, byte[] payload, int size, params int[] errorData);

        /// <summary>
        /// Every escaped byte is the marker with bit 0x20 flipped (0x5E, 0x5F, 0x5D), so none of
        /// the three markers can appear inside escaped data. A marker seen in the stream is
        /// therefore always framing.
        /// </summary>
        public const byte beginChar = 0x7E;
        public const byte endChar = 0x7F;
        public const byte escapeChar = 0x7D;

        public const int maxPacketSize = 500;
        public const int maxTrashDataSize = 500;
        /// <summary>
        /// Crc implements the industry standard Crc16 variant
        /// </summary>
        private Crc16 crcModule;
        /// <summary>
        /// This buffer is reused for every packet and handed directly to the delegates. Its
        /// contents are overwritten by later bytes, so a callback that keeps the data must copy it
        /// first.
        /// </summary>
        private byte[] packet;
        private int packetPosition;

        private byte[] trashData;
        private int trashDataPosition;

        private bool escapeNextCharacter;
        private bool packetStarted;

        private byte crcCounter;

        private PacketReceived APProtocolPacketReceived;
        private ErrorIndicator errorIndicator;

        /// <summary>
        /// The defaul constructor for APProtocol.
        /// </summary>
        /// <param name="packetReceived">PacketReceived callback delegate. This delegate is called whenever a packet has been
        /// read from the stream. This delegate will be called after the packet byte stream has been resolved to
        /// one coherrent packet still in the Byte (Syretia protocol) format.</param>
        /// <param name="errorIndicator">ErrorIndicator delegate. When there is a double start byte, a too long packet, 
        /// crc error or trashdata received, the errors will be reported here.</param>
        public APProtocol(PacketReceived packetReceived, ErrorIndicator errorIndicator)
            : this(packetReceived, errorIndicator, false)
        { 
        }

        /// <summary>
        /// This holds the received CRC. The first byte after the start marker goes to index 1 and
        /// the second to index 0.
        /// </summary>
        private byte[] crcBytes = new byte[2];
        /// <summary>
        /// The advanced constructor, this gives the ability to decide whether to use Small or Big endian outputs.
        /// </summary>
        /// <param name="packetReceived">PacketReceived callback delegate. This delegate is called whenever a packet has been
        /// read from the stream. This delegate will be called after the packet byte stream has been resolved to
        /// one coherrent packet still in the Byte (Syretia protocol) format.</param>
        /// <param name="errorIndicator">ErrorIndicator delegate. When there is a double start byte, a too long packet, 
        /// crc error or trashdata received, the errors will be reported here.</param>
        /// <param name="bigEndian"> The endien byte order of the Crc module. True means Big Endian and false
        /// Little Endian. </param>
 
        public APProtocol(PacketReceived packetReceived, ErrorIndicator errorIndicator, bool bigEndian)
        {
            APProtocolPacketReceived = packetReceived;
            this.errorIndicator = errorIndicator;
            escapeNextCharacter = false;
            packet = new byte[maxPacketSize];
            trashData = new byte[maxTrashDataSize];
            crcModule = new Crc16(bigEndian);
        }
        /// <summary>
        /// Standard destructor
        /// </summary>
        ~APProtocol()
        {
        }

        /// <summary>
        /// Reports any collected trash data to the ErrorIndicator delegate and clears it. This is done
        /// whenever a new packet starts, so incomplete packets are not mixed with complete packets.
        /// </summary>
        public void FlushTrashData()
        {
            if (trashDataPosition > 0)
            {
                // The raw trash data is passed on, so it can still be read
                errorIndicator(ProtocolError.TrashDataReceived, trashData, trashDataPosition);
                trashDataPosition = 0;
            }
        }

        private void packetStartReceived()
        {
            // Trash is reported before the new packet begins, so the two are never mixed in one
            // report.
            FlushTrashData();
            if (packetStarted)
            {
                // The unfinished previous packet is reported and then dropped when the buffer is
                // restarted.
                errorIndicator(ProtocolError.DoubleStartByte, packet, packetPosition);
            }
            packetPosition = 0;
            packetStarted = true;
            escapeNextCharacter = false;
            crcCounter = 0;
        }

    
        private void packetEndReceived()
        {
            if (packetStarted)
            {
                // The CRC covers everything after the two CRC bytes, including a header or command
                // byte written by the Create methods. An empty body is checked over zero bytes.
                UInt16 crc1 = crcModule.ComputeChecksumWithOffset(packet, 0, packetPosition);
                // The first wire byte is the low byte: 0x34 then 0x12 gives 0x1234. This order is
                // fixed here and does not consult the bigEndian setting.
                UInt16 crc2 = (UInt16)(crcBytes[1] | crcBytes[0] << 8);
                if (crc1 == crc2)
                {
                    APProtocolPacketReceived(packet, packetPosition);
                }
                else
                {
                    // both checksums are passed as error data
                    errorIndicator(ProtocolError.CrcError, packet, packetPosition, new int[] { crc1, crc2 }); 
                }
                packetPosition = 0;
                packetStarted = false;
            }
        }

        /// <summary>
        /// The first two bytes after a start are the CRC and never enter the packet. crcCounter
        /// stays at 2 until the next start resets it.
        /// </summary>
        private void apply_char(byte ch)
        {
            if (crcCounter == 0)
            {
                this.crcBytes[1] = ch;
                crcCounter++;
            }
            else if (crcCounter == 1)
            {
                this.crcBytes[0] = ch;
                crcCounter++;
            }
            else
            {
                packet[packetPosition++] = ch;
                // The check runs after storing, so at most 499 body bytes are accepted. Clearing
                // packetStarted sends the remaining bytes to trash until the next start marker.
                if (packetPosition >= maxPacketSize)
                {
                    // An empty array is reported because the partial packet is discarded.
                    errorIndicator(ProtocolError.DataPacketToLong, new byte[0], 0);
                    packetPosition = 0;
                    packetStarted = false;
                }
            }

        }
        /// <summary>
        /// Generally in the NewByte and ReadPacketFromStream methods, some characters need to be translated acording
        /// to the protocol standard :
        /// 0x7E -> 0x7D 0x5E
        /// 0x7F -> 0x7D 0x5F
        /// 0x7D -> 0x7D 0x5D
        /// This method toggles bit 0x20, so the same conversion is used for escaping and unescaping.
        /// </summary>
        /// <param name="ch"> The char that needs converted</param>
        /// <returns>The converted character</returns>
        private byte convert_char(byte ch)
        {
            // XOR with 0x20 is its own inverse, so the same call is used both for escaping and for
            // unescaping.
            return (byte)(ch ^ 0x20);
        }

        /// <summary>
        /// This method handles a packet byte from the stream. This is the main public method for the byte extraction
        /// </summary>
        /// <param name="data">The byte from the stream</param>
        public void NewByte(byte data)
        {
            if (data == beginChar)
            {
                packetStartReceived();
                return;
            }
            // No packet started so add to trash data.
            if (!packetStarted)
            {
                trashData[trashDataPosition++] = data;
                // Long runs of trash are reported in chunks of 500 bytes, so the buffer never
                // overflows.
                if (trashDataPosition >= maxTrashDataSize)
                {
                    errorIndicator(ProtocolError.TrashDataReceived, trashData, trashDataPosition);
                    trashDataPosition = 0;
                }
                return;
            }

            // An end marker is only honoured inside a packet. Outside one it is stored as trash by
            // the branch above.
            if (data == endChar)
            {
                packetEndReceived();
                return;
            }

            if (data == escapeChar)
            {
                escapeNextCharacter = true;
                return;
            }

            if (escapeNextCharacter)
            {
                apply_char(convert_char(data));
                escapeNextCharacter = false;
                return;
            }

            apply_char(data);

        }
        /// <summary>
        /// Same as NewBytes, but for passing in a array of converted serial stream bytes;
        /// </summary>
        /// <param name="bytes">Byte aligned array</param>
        /// <param name="length">Number of bytes of the array to pass on to the NewByte method</param>
        public void NewByteArray(byte[] bytes, int length)
        {
            for (int i = 0; i < length; i++)
            {
                NewByte(bytes[i]);
            }
        }


        /// <summary>
        /// This extracts a packet formatted for a binary endoding.
        /// It finds the start char, removes it and extracts the data until the end char.</summary>
        /// <param name="br">The binary strem to extract from.</param>
        public void ReadPacketFormStream(System.IO.BinaryReader br)
        {
            // Any trash collected earlier through NewByte is dropped here without being reported.
            trashDataPosition = 0;
            // Find next start
            byte data;
            while (true)
            {
                // BinaryReader.ReadByte blocks until data is available and throws
                // EndOfStreamException at the end of the stream. This method therefore returns
                // only after an end marker is read.
                data = br.ReadByte();
                if (data == beginChar)
                {
                    break;
                }
                else
                {
                    // No packet started so add to trash data.
                    trashData[trashDataPosition++] = data;
                    if (trashDataPosition >= maxTrashDataSize)
                    {
                        errorIndicator(ProtocolError.TrashDataReceived, trashData, trashDataPosition);
                        trashDataPosition = 0;
                    }
                }
            }

            packetStartReceived();
            // The first 2 bytes after the start are the crc, apply_char stores them.
            while (true)
            {
                data = br.ReadByte();
                if (data == endChar)
                {
                    // If the packet overflowed, packetStarted is already false, so nothing is
                    // delivered and the method returns with no packet.
                    packetEndReceived();
                    break;
                }

                if (data == escapeChar)
                {
                    // The escaped byte is read immediately, so escape state never carries over
                    // between calls here, unlike in NewByte.
                    data = convert_char(br.ReadByte());
                    apply_char(data);
                }
                else if (data == beginChar)
                {
                    packetStartReceived();
                }
                else
                {
                    apply_char(data);
                }

            }
        }

        private byte[] escapeArray(byte[] input)
        {
            var outputList = new List<byte>();
            // Escape each byte in the input array
            foreach (byte inputByte in input)
            {
                outputList.AddRange(escapeByte(inputByte));
            }
            // return the data
            return outputList.ToArray();
        }

        private byte[] escapeByte(byte b)
        {
            if (b == beginChar || b == endChar || b == escapeChar)
            {
                return new byte[] { escapeChar, convert_char(b) };
            }
            else
            {
                return new byte[] { b };
            }
        }

        /// <summary>
        /// pointer is advanced by one or two bytes. The caller's UInt16 counter wraps past 65535.
        /// </summary>
        private void writeEscapeByte(byte b, byte[] output, ref UInt16 pointer)
        {
            if (b == beginChar || b == endChar || b == escapeChar)
            {
                output[pointer++] = escapeChar;
                output[pointer++] = convert_char(b);
            }
            else
            {
                output[pointer++] = b;
            }
        }

        public byte[] CreateRSPacket(APPacket content)
        {
            var outputList = new List<byte>();
            byte[] payload = content.Payload.ToByteArray();
            // The CRC covers the command byte followed by the payload. This matches the receiver,
            // which sees the command as the first packet byte.
            byte[] crc = crcModule.ComputeChecksumBytesWithOffsetAndHeader((byte)content.Command, payload, 0, payload.Length);
            outputList.Add(beginChar);
            outputList.AddRange(escapeArray(crc));
            outputList.Add((byte)content.Command);
            outputList.AddRange(escapeArray(payload));
            outputList.Add(endChar);
            return outputList.ToArray();
        }
        /// <summary>
        /// This method is for creating serial packets that can be sent to a serial port as data.
        /// This method takes care of byte stuffing the data in the input. The output array MUST
        /// have 8 + inputlength*2 bytes allocated space in it.
        /// </summary>
        /// <param name="input">input is the datastream before packaging</param>
        /// <param name="inputLength">The length of the input</param>
        /// <param name="output">Output must be a appropiatly sized array to contain the packaged version of input</param>
        /// <returns>the ammount of relevant bytes in output</returns>
        public UInt16 CreatePacket(byte[] input, UInt16 inputLength, byte[] output)
        {
            UInt16 OutputCounter = 0;
            byte[] crcBuffer = crcModule.ComputeChecksumBytesWithOffset(input, 0, inputLength);
            output[OutputCounter++] = beginChar;
            writeEscapeByte(crcBuffer[0], output, ref OutputCounter);
            writeEscapeByte(crcBuffer[1], output, ref OutputCounter);
            for (UInt16 i = 0; i < inputLength; i++)
            {
                writeEscapeByte(input[i], output, ref OutputCounter);
            }
            output[OutputCounter++] = endChar;
            return OutputCounter;
        }

        /// <summary>
        /// The header is escaped and CRC-checked like the data, and it arrives as packet[0] on the
        /// receiving side. The output needs room for two more bytes than CreatePacket requires.
        /// </summary>
        public UInt16 CreatePacketWithHeader(byte header, byte[] input, UInt16 inputLength, byte[] output)
        {
            UInt16 OutputCounter = 0;
            byte[] crcBuffer = crcModule.ComputeChecksumBytesWithOffsetAndHeader(header, input, 0, inputLength);
            output[OutputCounter++] = beginChar;
            writeEscapeByte(crcBuffer[0], output, ref OutputCounter);
            writeEscapeByte(crcBuffer[1], output, ref OutputCounter);
            writeEscapeByte(header, output, ref OutputCounter);
            for (UInt16 i = 0; i < inputLength; i++)
            {
                writeEscapeByte(input[i], output, ref OutputCounter);
            }
            output[OutputCounter++] = endChar;
            return OutputCounter;
        }
    }

}
