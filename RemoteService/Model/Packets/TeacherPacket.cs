/*
 * A socket and remote packet that reports a key pressed on a remote. It carries a TeacherKeyCode
 * and has a semicolon-separated text form that is also used by ToString.
 */
using System;
using CommonLib.SyretiaSerialProtocol.NetPackets;

namespace RemoteService.Model.Packets
{
    public class TeacherPacket : RemotePacket, IRemotePacket, ISocketPacket
    {
        public SocketPacketType SocketPacketType { get { return SocketPacketType.TeacherPacket; } }
        public RemotePacketType PacketType { get { return RemotePacketType.PresenceInfo; } }

        public TeacherKeyCode KeyCode { get; set; }

        public TeacherPacket() { }

        public TeacherPacket(TeacherKeyCode keyCode)
        {
            KeyCode = keyCode;
        }

        public static string TeacherToSimpleString(TeacherPacket packet)
        {
            // The key code is written as its integer value. For example, remote 5 sending a key
            // whose code is 3 at 10:15:30.250 gives
            // "TeacherPacket;RemoteID;5;Key;3;Time;10:15:30.250".
            return String.Format("TeacherPacket;RemoteID;{1};Key;{2};Time;{0}", packet.Timestamp.ToString("HH:mm:ss.fff"), packet.RemoteNumber, (int)packet.KeyCode);
        }

        public override string ToString()
        {
            return TeacherToSimpleString(this);
        }
    }
}
