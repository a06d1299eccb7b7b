namespace RemoteService.Model.Packets
{
    /// <summary>
    /// A packet exchanged with socket clients as one JSON object, keyed by SocketPacketType.
    /// </summary>
    public interface ISocketPacket
    {
        SocketPacketType SocketPacketType { get; }
    }
}
