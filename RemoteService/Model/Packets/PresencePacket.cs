/*
 * A socket and remote packet that reports a remote's presence. It is filled from a HandUpPacket
 * net packet and carries the sender's device number, serial value, time and index.
 */
using System;
using CommonLib.SyretiaSerialProtocol.NetPackets;

namespace RemoteService.Model.Packets
{
    public class PresencePacket : RemotePacket, IRemotePacket, ISocketPacket
    {
        public SocketPacketType SocketPacketType { get { return SocketPacketType.PresencePacket; } }
        public RemotePacketType PacketType { get { return RemotePacketType.PresenceInfo; } }

        public string IndexNumber { get; set; }

        /// <summary>
        /// The index defaults to an empty string, so a packet built this way serializes with an
        /// empty index rather than null.
        /// </summary>
        public PresencePacket() 
        {
            IndexNumber = "";
        }

        public PresencePacket(NetPacket packet)
        {
            // Only hand-up packets are accepted. Any other net packet type throws before any field
            // is set.
            if (packet.PacketType != NetPacketType.HandUpPacket)
                throw new ArgumentException("Expected HandUpPacket packet, got:" + packet.PacketType.ToString());
            HandUpPacket p = (HandUpPacket)packet.Payload;
            RemoteNumber = packet.Header.Src.DeviceNo;
            RemoteSerialNumber = packet.Header.Src.Value;
            Timestamp = p.Time;
            IndexNumber = p.Index;

        }

        public static string PresenceToSimpleString(PresencePacket packet)
        {
            // The arguments are numbered so RemoteID comes first. For example, remote 7 at
            // 09:05:03.120 gives "PresencePacket;RemoteID;7;Time;09:05:03.120".
            return String.Format("PresencePacket;RemoteID;{1};Time;{0}", packet.Timestamp.ToString("HH:mm:ss.fff"), packet.RemoteNumber);
        }
    }
}
