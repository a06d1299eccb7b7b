/*
 * Turns a login network packet into a remote login record carrying the sender's device number,
 * serial value, index and names, and formats it as one log line.
 */
using System;
using CommonLib.SyretiaSerialProtocol.NetPackets;

namespace RemoteService.Model.Packets
{
    /// <summary>
    /// A remote logging in: from a login NetPacket with the names it carries, or from a key press
    /// during the login period.
    /// </summary>
    public class LoginPacket : RemotePacket, IRemotePacket, ISocketPacket
    {
        public SocketPacketType SocketPacketType { get { return SocketPacketType.LoginPacket; } }
        public RemotePacketType PacketType { get { return RemotePacketType.Login; } }

        public string Index { get; set; }
        public string Forname1 { get; set; }
        public string Surname1 { get; set; }
        public string Forname2 { get; set; }
        public string Surname2 { get; set; }

        /// <summary>
        /// Empty strings instead of null keep formatting and consumers free of null names.
        /// </summary>
        public LoginPacket()
        {
            Index = "";
            Forname1 = "";
            Surname1 = "";
            Forname2 = "";
            Surname2 = "";
        }

        public LoginPacket(NetPacket packet)
        {
            // Only login packets are accepted; any other type throws ArgumentException.
            if (packet.PacketType != NetPacketType.LoginPacket)
                throw new ArgumentException("Expected LoginPacketV2 packet, got:" + packet.PacketType.ToString());
            // NetPacket.ParseFromArray always stores a LoginPacketV2 for the login type, so this
            // cast holds.
            LoginPacketV2 login = (LoginPacketV2)packet.Payload;
            // The remote's number and serial both come from the header's source address.
            RemoteNumber = packet.Header.Src.DeviceNo;
            RemoteSerialNumber = packet.Header.Src.Value;
            Index = login.Index;
            Forname1 = login.Forname1;
            Surname1 = login.Surname1;
            Forname2 = login.Forname2;
            Surname2 = login.Surname2;
        }

        public static string LoginToSimpleString(LoginPacket packet)
        {
            // The format indices are out of order on purpose to put the remote first, for example
            // "LoginPacket;RemoteID;5;Time;10:15:02.340;Index;A12".
            return String.Format("LoginPacket;RemoteID;{1};Time;{0};Index;{2}", packet.Timestamp.ToString("HH:mm:ss.fff"), packet.RemoteNumber, packet.Index);
        }

        public override string ToString()
        {
            return LoginToSimpleString(this);
        }
    }
}
