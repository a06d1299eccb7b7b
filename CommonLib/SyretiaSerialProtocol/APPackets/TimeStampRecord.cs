/*
 * Reads and writes the 4-byte receiver time stamp through EndianConverter, always most significant
 * byte first, so parsing and writing are exact inverses.
 */
namespace CommonLib.SyretiaSerialProtocol.APPackets
{
    /// <summary>
    /// The receiver's 4-byte time stamp, most significant byte first.
    /// </summary>
    public class TimeStampRecord : PacketPayloadBase
    {
        public uint TimeStamp { get; private set; }

        public TimeStampRecord(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        public override int Size
        {
            get { return 4; }
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            // Needs four bytes from offset; for example, bytes 00 00 01 02 give 258.
            TimeStamp = EndianConverter.ToUInt32(array, offset, true);
        }

        public override byte[] ToByteArray()
        {
            return EndianConverter.ToByteArray(TimeStamp, true);
        }

        public override string ToString()
        {
            return "TimeStamp: " + TimeStamp;
        }
    }
}
