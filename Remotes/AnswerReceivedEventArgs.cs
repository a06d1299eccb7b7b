/*
 * Carries one AnswerPacket to event handlers as EventArgs; the constructor stores it as given,
 * even null, and it is only readable afterward.
 */
using System;
using RemoteService.Model.Packets;

namespace Remotes
{
    public class AnswerReceivedEventArgs : EventArgs
    {
        private AnswerPacket packet;

        public AnswerReceivedEventArgs(AnswerPacket packet)
        {
            this.packet = packet;
        }

        public AnswerPacket Packet
        {
            get { return packet; }
        }
    }
}
