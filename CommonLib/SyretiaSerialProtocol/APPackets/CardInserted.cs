/*
 * Holds a card-inserted payload, one status byte followed by ATR bytes, read from and written back
 * to that same layout.
 */
using System;

namespace CommonLib.SyretiaSerialProtocol.APPackets
{
    public class CardInserted : PacketPayloadBase
    {
        private byte CardStatus;
        private byte[] AtrBytes;

        public CardInserted(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        public bool IsAtrOK
        {
            // Convert.ToBoolean is true for any nonzero byte, so the ATR counts as OK only when
            // the status byte is 0.
            get { return !Convert.ToBoolean(CardStatus); }
        }

        public override int Size
        {
            get { return AtrBytes.Length + 1; }
        }

        public override byte[] ToByteArray()
        {
            byte[] bytes = new byte[AtrBytes.Length + 1];

            bytes[0] = CardStatus;
            Array.Copy(AtrBytes, 0, bytes, 1, AtrBytes.Length);

            return bytes;
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            // Everything after the status byte up to the end of the array is taken as ATR: a
            // 10-byte array at offset 2 gives status array[2] and 7 ATR bytes.
            int dataLength = array.Length - offset - 1;

            CardStatus = array[offset];
            AtrBytes = new byte[dataLength];

            Array.Copy(array, offset + 1, AtrBytes, 0, dataLength);
        }
    }
}
