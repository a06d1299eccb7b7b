/*
 * Socket packet that always reports itself as an error indication and carries an error type and
 * message text.
 */
using System;

namespace RemoteService.Model.Packets
{
    public class ErrorIndicationPacket : ISocketPacket
    {
        public ErrorIndicationPacket() {}

        public SocketPacketType SocketPacketType
        {
            get { return SocketPacketType.ErrorIndicationPacket; }
        }

        public ErrorIndicationType ErrorType { get; set; }

        public String Message { get; set; }
    }
}
