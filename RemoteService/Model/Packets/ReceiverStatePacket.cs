namespace RemoteService.Model.Packets
{
    /// <summary>
    /// A ReceiverState sent by a client to set it on every receiver.
    /// </summary>
    public class ReceiverStatePacket : ReceiverState, ISocketPacket
    {
        public SocketPacketType SocketPacketType
        {
            get { return SocketPacketType.NewState; }
        }
    }
}
