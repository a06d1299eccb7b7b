/*
 * Kinds of fault reported while reading the serial protocol.
 */
namespace CommonLib.SyretiaSerialProtocol
{
    public enum ProtocolError
    {
        TrashDataReceived,
        DoubleStartByte,
        CrcError,
        DataPacketToLong
    }
}
