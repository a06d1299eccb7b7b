using System;

namespace CommonLib.SyretiaSerialProtocol.NetPackets
{
    /// <summary>
    /// 4-byte network address of a device, most significant byte first. Value is the device's
    /// serial number; its low 16 bits are the device number (chosen here, to match the 16-bit
    /// MaxRemotePacket).
    /// </summary>
    public class Address : PacketPayloadBase
    {
        public uint Value { get; private set; }

        public int DeviceNo
        {
            get { return (int)(Value & 0xFFFF); }
        }

        public override int Size
        {
            get { return 4; }
        }

        public Address()
        {
        }

        public Address(uint value)
        {
            Value = value;
        }

        public Address(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            Value = EndianConverter.ToUInt32(array, offset, true);
        }

        public override byte[] ToByteArray()
        {
            return EndianConverter.ToByteArray(Value, true);
        }

        public override string ToString()
        {
            return String.Format("{0} (0x{1:X8})", DeviceNo, Value);
        }
    }
}
