/*
 * Holds the 26-byte result of a network test and converts it to and from bytes. Parsing decodes
 * counters, the test time, a 10-entry link quality table and a derived average. It keeps bytes
 * 18-25 untouched so that ToByteArray can emit them again; the average itself is never written
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib;

namespace CommonLib.SyretiaSerialProtocol.NetPackets
{
    public class NetTestResult : PacketPayloadBase
    {
        private const int LinkQualityTableSize = 10;

        public byte LostBeacons { get; set; }
        public byte SentPackets { get; set; }
        public byte HandledPackets { get; set; }
        public byte TimoutedPackets { get; set; }
        public uint TestTime { get; set; }
        /// <summary>
        /// Must stay 10 bytes long, or ToByteArray emits a frame whose size is not 26.
        /// </summary>
        public byte[] LinkQualityTable { get; set; }

        public byte LinkQualityAverage { get; set; }

        private byte[] rawTail { get; set; }

        public override int Size
        {
            get { return 26; }
        }

        public override string ToString()
        {
            return string.Format("LostBeacons: {0}, SentPackets: {1}, HandledPackets: {2}, TimeoutedPackets: {3}, TestTime: {4}, AvgLinkHex: {5:X2}, LinkTableHex: {6}",
                LostBeacons, SentPackets, HandledPackets, TimoutedPackets, TestTime, LinkQualityAverage, ArrayUtils.ArrayToHexString(LinkQualityTable, " "));
        }

        public NetTestResult()
        {
            rawTail = new byte[8];
            LinkQualityTable = new byte[LinkQualityTableSize];
        }

        /// <summary>
        /// Chaining to this() creates the table and tail arrays that ParseFromArray copies into.
        /// </summary>
        public NetTestResult(byte[] array, int offset)
            : this()
        {
            this.ParseFromArray(array, offset);
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            // Unlike the header, exactly 26 bytes must remain after offset; a longer or shorter
            // buffer is rejected.
            if (array.Length - offset != this.Size)
            {
                throw new ArgumentException();
            }

            LostBeacons = array[offset];
            SentPackets = array[offset + 1];
            // In the byte layout the timed-out count comes before the handled count, the reverse
            // of the property order.
            TimoutedPackets = array[offset + 2];
            HandledPackets = array[offset + 3];
            TestTime = EndianConverter.ToUInt32(array, offset + 4, true);
            // Bytes 8-17 hold the table; the tail copied below starts right after it, at byte 18.
            Array.Copy(array, offset + 8, LinkQualityTable, 0, LinkQualityTableSize);

            // The sum at 19 and the count at 23 lie inside the 8 raw bytes copied below. For
            // example, a sum of 500 over 10 samples gives an average of 50. A count of zero gives
            // 0, and a quotient above 255 is truncated to its low byte.
            UInt32 suma = EndianConverter.ToUInt32(array, offset + 19, true);
            UInt16 pocet = EndianConverter.ToUInt16(array, offset + 23, true);
            LinkQualityAverage = pocet == 0 ? (byte)0 : (byte)((suma) / pocet);

            Array.Copy(array, offset + 18, rawTail, 0, 8);
        }

        public override byte[] ToByteArray()
        {
            var bytes = new List<byte>();
            bytes.Add(LostBeacons);
            bytes.Add(SentPackets);
            bytes.Add(TimoutedPackets);
            bytes.Add(HandledPackets);
            bytes.AddRange(EndianConverter.ToByteArray(TestTime, true));
            bytes.AddRange(LinkQualityTable);
            // Output is 4 + 4 + 10 + 8 = 26 bytes, matching Size.
            bytes.AddRange(rawTail);
            return bytes.ToArray();
        }
    }
}
