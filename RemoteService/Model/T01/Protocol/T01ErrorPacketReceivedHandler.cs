/*
 * Declares the callback signature for a bad packet: its byte buffer, the byte count and the
 * detected error kind.
 */
namespace RemoteService.Model.T01.Protocol
{
    public delegate void T01ErrorPacketReceivedHandler(byte[] array, int size, T01PacketErrorType errorType);
}
