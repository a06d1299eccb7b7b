using System;

namespace RemoteService.Model.Packets
{
    /// <summary>
    /// A packet from a remote, passed from a receiver to the clients.
    /// </summary>
    public interface IRemotePacket : ISocketPacket
    {
        RemotePacketType PacketType { get; }

        int RemoteNumber { get; }

        UInt32 RemoteSerialNumber { get; }
    }
}
