/*
 * Frames one packet as a leading command byte followed by a payload whose layout depends on that
 * command. Parsing reads the command at the offset and hands the bytes from offset plus one to the
 * payload class matching that command. Serializing writes the same command byte back in front of
 * the payload's own bytes, so ToByteArray mirrors ParseFromArray.
 */
using System;
using System.Collections.Generic;
using CommonLib.SyretiaSerialProtocol.APPackets;
using CommonLib.SyretiaSerialProtocol.NetPackets;

namespace CommonLib.SyretiaSerialProtocol
{
    public class APPacket : PacketPayloadBase
    {
        public APPacketType Command { get; private set; }
        public IPacketPayload Payload { get; private set; }

        public APPacket(byte[] array, int offset)
        {
            // Sets both Command and Payload from the array; an unrecognized command byte makes
            // this constructor throw NotImplementedException.
            ParseFromArray(array, offset);
        }

        public APPacket(APPacketType command, IPacketPayload payload)
        {
            Command = command;
            Payload = payload;
        }

        public override byte[] ToByteArray()
        {
            List<byte> bytes = new List<byte>();
            // The cast keeps the command's byte value, which is the first byte ParseFromArray
            // reads back.
            bytes.Add((byte)Command);
            bytes.AddRange(Payload.ToByteArray());
            return bytes.ToArray();
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            Command = (APPacketType)array[offset];
            switch (Command)
            {
                case APPacketType.NetworkPacket:
                    // Every payload is parsed starting one byte past the command, so payload
                    // classes see their own first byte at offset + 1.
                    Payload = new NetPacket(array, offset + 1);
                    break;
                case APPacketType.SoftwareVersion:
                    Payload = new SoftwareVersion(array, offset + 1);
                    break;
                case APPacketType.NetworkAddress:
                    Payload = new NetPackets.Address(array, offset + 1);
                    break;
                case APPacketType.SetTimestampRecord:
                    Payload = new TimeStampRecord(array, offset + 1);
                    break;
                case APPacketType.SetMaxRemoteNumber:
                    Payload = new MaxRemotePacket(array, offset + 1);
                    break;
                case APPacketType.SCInsertedIndication:
                    Payload = new CardInserted(array, offset + 1);
                    break;
                case APPacketType.SCPresenceInfo:
                    Payload = new CardStatus(array, offset + 1);
                    break;
                // Reset and card-removed indications carry no payload, so nothing past the command
                // byte is read for them.
                case APPacketType.ResetIndication:
                    Payload = new EmptyPayload();
                    break;
                case APPacketType.SCRemovedIndication:
                    Payload = new EmptyPayload();
                    break;
                default:
                    throw new NotImplementedException(String.Format("Command {0} not implemented yet", Command));
            }
        }

        public override string ToString()
        {
            // Index 2 prints the command name first, then index 0 its byte as two hex digits, then
            // index 1 the payload bytes.
            return String.Format("{2} (0x{0:X2}) , Payload: {1}", (byte)Command, Payload.ToArrayString(), Command);
        }
    }
}
