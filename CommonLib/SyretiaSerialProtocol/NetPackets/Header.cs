/*
 * Represents the 12-byte header of a network frame and converts it to and from bytes.
 * ParseFromArray reads fields at fixed offsets and ToByteArray writes them back in the same order,
 * so a parsed header round-trips. The type byte packs a frame version in its high nibble and a
 * frame type in its low nibble.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib;

namespace CommonLib.SyretiaSerialProtocol.NetPackets
{
    public class Header : PacketPayloadBase
    {
        /// <summary>
        /// The checksum is only carried: it is read and written back but never computed here.
        /// </summary>
        ushort crc;
        byte type;
        Address dst;
        Address src;
        byte sequence;

        public override int Size
        {
            get { return 12; }
        }

        public override string ToString()
        {
            return string.Format("Src: {0}, Dst: {1}, Frame: {2}, Sequence: {3}, Ver: {4}",
                Src, Dst, FrameType, Sequence, FrameVersion);
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            // Needs at least 12 bytes from offset; any bytes after them are ignored.
            if (array.Length - offset < this.Size)
            {
                throw new ArgumentException();
            }
            // Layout: bytes 0-1 crc, 2 type, 3-6 destination, 7-10 source, 11 sequence.
            crc = EndianConverter.ToUInt16(array, offset, true);
            type = array[offset + 2];
            dst = new Address(EndianConverter.ToUInt32(array, offset + 3, true));
            src = new Address(EndianConverter.ToUInt32(array, offset + 7, true));
            sequence = array[offset + 11];
        }

        public override byte[] ToByteArray()
        {
            var result = new List<byte>();
            result.AddRange(EndianConverter.ToByteArray(crc, true));
            result.Add(type);
            result.AddRange(dst.ToByteArray());
            result.AddRange(src.ToByteArray());
            result.Add(sequence);

            return result.ToArray();
        }

        public Header()
        {
            dst = new Address();
            src = new Address();
        }

        public Header(byte[] sourceArray, int sourceStartIndex)
        {
            ParseFromArray(sourceArray, sourceStartIndex);
        }

        public byte Type { get { return type; } }
        public Address Dst { get { return dst; } }
        public Address Src { get { return src; } }
        public byte Sequence { get { return sequence; } set { sequence = value; } }

        public byte FrameVersion
        {
            // For a type byte of 0x23 the version is 2 and FrameType is 3; setting the version to
            // 5 clears the high nibble and gives 0x53.
            get { return (byte)(type >> 4); }
            set
            {
                type &= 0x0F;
                type |= (byte)(value << 4);
            }
        }

        public NetFrameType FrameType
        {
            get { return (NetFrameType)(byte)(type & 0x0F); }
            set
            {
                type &= 0xF0;
                type |= (byte)value;
            }
        }

    }
}
