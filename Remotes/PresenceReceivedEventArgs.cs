/*
 * Holds one PresencePacket for handlers; the constructor stores it as given, and the Packet
 * property only returns it.
 */
using RemoteService.Model.Packets;

namespace Remotes
{
    public class PresenceReceivedEventArgs
    {
        private PresencePacket packet;

        public PresenceReceivedEventArgs(PresencePacket packet)
        {
            this.packet = packet;
        }

        public PresencePacket Packet
        {
            get { return packet; }
        }        
    }
}
