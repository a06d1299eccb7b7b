/*
 * Holds one ErrorIndicationPacket for error handlers; the constructor stores it as given, and the
 * property only reads it back.
 */
using RemoteService.Model.Packets;

namespace Remotes
{
    public class ErrorReceivedEventArgs
    {
        private ErrorIndicationPacket packet;

        public ErrorReceivedEventArgs(ErrorIndicationPacket packet)
        {
            this.packet = packet;
        }

        public ErrorIndicationPacket Packet
        {
            get { return packet; }
        }        
    }
}
