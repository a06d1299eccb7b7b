/*
 * Reads and writes the one-byte smart-card presence payload. Any non-zero byte reads as present,
 * and writing gives 1 or 0, so a received 0x05 is written back as 0x01.
 */
using System;

namespace CommonLib.SyretiaSerialProtocol.APPackets
{
    /// <summary>
    /// One byte telling whether a smart card is in the receiver (non-zero) or not.
    /// </summary>
    public class CardStatus : PacketPayloadBase
    {
        public bool IsCardPresent { get; private set; }

        public CardStatus(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        public override int Size
        {
            get { return 1; }
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            // There is no bounds check here, so offset must point inside the array.
            IsCardPresent = Convert.ToBoolean(array[offset]);
        }

        public override byte[] ToByteArray()
        {
            return new byte[] { Convert.ToByte(IsCardPresent) };
        }

        public override string ToString()
        {
            return "Card present: " + IsCardPresent;
        }
    }
}
