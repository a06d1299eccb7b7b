/*
 * The contract for protocol payloads: a size, parsing from an array at an offset, and writing back
 * to bytes.
 */
namespace CommonLib.SyretiaSerialProtocol
{
    public interface IPacketPayload
    {
        int Size { get; }

        byte[] ToByteArray();

        string ToArrayString();

        void ParseFromArray(byte[] array, int offset);
    }
}
