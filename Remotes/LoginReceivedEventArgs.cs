/*
 * Holds one LoginPacket, stored as given by the constructor and exposed through a read-only
 * property.
 */
using RemoteService.Model.Packets;

namespace Remotes
{
    public class LoginReceivedEventArgs
    {
        private LoginPacket packet;

        public LoginReceivedEventArgs(LoginPacket packet)
        {
            this.packet = packet;
        }

        public LoginPacket Packet
        {
            get { return packet; }
        }        
    }
}
