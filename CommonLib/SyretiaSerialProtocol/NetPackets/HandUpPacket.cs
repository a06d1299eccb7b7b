/*
 * Parses and writes the 12-byte raised-hand payload. Because the time of day carries no date, the
 * date comes from the clock when parsing happens.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CommonLib.SyretiaSerialProtocol.NetPackets
{
    /// <summary>
    /// A raised hand: the 8-byte ASCII index padded with zeros, then the time as hour, minute,
    /// second and tens of milliseconds, as in AnswerSQPacketV2.
    /// </summary>
    public class HandUpPacket : PacketPayloadBase
    {
        const int indexSize = 8;

        public string Index { get; private set; }
        public DateTime Time { get; private set; }

        public HandUpPacket(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        public override int Size
        {
            get { return 12; }
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            // The payload must end exactly at the end of the array, so trailing bytes make parsing
            // fail.
            if (array.Length - offset != Size)
                throw new ArgumentException("Wrong HandUpPacket length");
            // Keeps only the text before the first zero, dropping the padding.
            Index = Encoding.ASCII.GetString(array, offset, indexSize).Split('\0')[0];
            int timeOffset = offset + indexSize;
            // Hour, minute and second bytes out of range make the DateTime constructor throw. The
            // fourth byte is tens of milliseconds, so 0 to 99 gives 0 to 990 ms.
            DateTime now = DateTime.Now;
            Time = new DateTime(now.Year, now.Month, now.Day, array[timeOffset], array[timeOffset + 1],
                array[timeOffset + 2], array[timeOffset + 3] * 10, DateTimeKind.Local);
        }

        public override byte[] ToByteArray()
        {
            List<byte> bytes = new List<byte>(Encoding.ASCII.GetBytes(Index));
            // Index must be at most eight ASCII bytes for the padding count to be non-negative.
            bytes.AddRange(new byte[indexSize - bytes.Count]);
            // Dividing by ten truncates, so 456 ms is written as 45 and reads back as 450 ms.
            bytes.AddRange(new byte[] { (byte)Time.Hour, (byte)Time.Minute, (byte)Time.Second, (byte)(Time.Millisecond / 10) });
            return bytes.ToArray();
        }

        public override string ToString()
        {
            return String.Format("Index: {0}, Time: {1}", Index, Time.ToString("HH:mm:ss.fff"));
        }
    }
}
