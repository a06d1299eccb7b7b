/*
 * Declares a socket server contract that raises an event for each received text packet, broadcasts
 * a packet to all clients, and reports client count and connection changes.
 */
using System;

namespace RemoteService.Model.Server
{
    public delegate void SocketPacketReceivedHandler(string packet);

    public delegate void SocketPakcetReceivedHandler(string packet, long connectionID);

    public interface IRemoteSocketServer
    {
        event SocketPacketReceivedHandler SocketPacketReceived;

        void SendSocketPacketToAll(string packet);

        int ConnectedClients { get; }

        event EventHandler ClientConnected;
        event EventHandler ClientDisconnected;
    }
}
