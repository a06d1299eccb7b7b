/*
 * Holds one TeacherPacket, set by the constructor and afterward only readable through the Packet
 * property.
 */
using RemoteService.Model.Packets;

namespace Remotes
{
    public class TeacherReceivedArgs
    {
        private TeacherPacket packet;

        public TeacherReceivedArgs(TeacherPacket packet)
        {
            this.packet = packet;
        }

        public TeacherPacket Packet
        {
            get { return packet; }
        }        
    }
}
