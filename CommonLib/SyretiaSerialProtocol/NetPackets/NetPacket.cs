/*
 * Parses a network packet by reading the Header, then the type byte, then choosing the payload
 * class from that type. ToByteArray writes the same three parts back in the same order. Size is
 * only meaningful once parsing has set Header and Payload.
 */
using System;
using System.Collections.Generic;

namespace CommonLib.SyretiaSerialProtocol.NetPackets
{
    /// <summary>
    /// A packet from the radio network: the 12-byte Header, one NetPacketType byte, then the
    /// payload that the type names, running to the end of the array.
    /// </summary>
    public class NetPacket : PacketPayloadBase
    {
        public Header Header { get; private set; }
        public NetPacketType PacketType { get; private set; }
        public IPacketPayload Payload { get; private set; }

        public NetPacket(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        public override int Size
        {
            // Uses Header and Payload, which exist only after ParseFromArray has run.
            get { return Header.Size + 1 + Payload.Size; }
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            Header = new Header(array, offset);
            // The type byte sits right after the header; with offset 0, the type is byte 12 and
            // the payload starts at byte 13.
            int payloadOffset = offset + Header.Size + 1;
            PacketType = (NetPacketType)array[payloadOffset - 1];
            // Any type without a case throws, so callers get an exception instead of a packet.
            switch (PacketType)
            {
                case NetPacketType.AnswerSingleQuestion:
                    Payload = new AnswerSQPacketV2(array, payloadOffset);
                    break;
                case NetPacketType.HandUpPacket:
                    // HandUpPacket requires the array to end right after its 12 bytes, so this
                    // packet must be the last thing in the array.
                    Payload = new HandUpPacket(array, payloadOffset);
                    break;
                case NetPacketType.LoginPacket:
                    // LoginPacketV2 is built empty and then parsed, unlike the other payloads,
                    // which parse in their constructors.
                    LoginPacketV2 login = new LoginPacketV2();
                    login.ParseFromArray(array, payloadOffset);
                    Payload = login;
                    break;
                case NetPacketType.NetTestResult:
                    Payload = new NetTestResult(array, payloadOffset);
                    break;
                default:
                    throw new NotImplementedException(String.Format("Net packet {0} not implemented yet", PacketType));
            }
        }

        public override byte[] ToByteArray()
        {
            // The mirror of ParseFromArray: header bytes, then the type byte, then the payload.
            List<byte> bytes = new List<byte>(Header.ToByteArray());
            bytes.Add((byte)PacketType);
            bytes.AddRange(Payload.ToByteArray());
            return bytes.ToArray();
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}: {2}", Header, PacketType, Payload);
        }
    }
}
