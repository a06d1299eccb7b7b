/*
 * A socket packet that carries nothing but its type. It is used for pings, terminating notices and
 * device-count changes, and defaults to Unknown.
 */
namespace RemoteService.Model.Packets
{
    public class EmptyPayloadPacket : ISocketPacket
    {
        public SocketPacketType SocketPacketType { get; set; }

        public EmptyPayloadPacket()
        {
            this.SocketPacketType = SocketPacketType.Unknown;
        }
        public EmptyPayloadPacket(SocketPacketType packetType)
        {
            this.SocketPacketType = packetType;
        }
    }
}
