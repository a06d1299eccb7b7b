/*
 * Holds one ReceiversInfoPacket; the constructor stores the reference as given, and Packet exposes
 * it without allowing replacement.
 */
using RemoteService.Model.Packets;

namespace Remotes
{
    public class ReceiversInfoReceivedEventArgs
    {
        private ReceiversInfoPacket packet;

        public ReceiversInfoReceivedEventArgs(ReceiversInfoPacket packet)
        {
            this.packet = packet;
        }

        public ReceiversInfoPacket Packet
        {
            get { return packet; }
        }        
    }
}
