/*
 * Runs a TCP listener on all local addresses and turns received UTF-8 text into string packets
 * through a SocketPacketManager created with "\r\n", re-raising each one as SocketPacketReceived.
 * The socket library calls the overridden On* methods, and each accepted connection or received
 * buffer arms the next BeginReceive so reading continues. ConnectedClients is counted under a lock
 * and drives the ClientConnected and ClientDisconnected events, while SendSocketPacketToAll frames
 * one packet and queues it to every open connection.
 */
using System;
using System.Text;
using System.Linq;
using System.Net;
using log4net;
using ALAZ.SystemEx.NetEx.SocketsEx;

namespace RemoteService.Model.Server
{
    public class RemoteSocketServer : BaseSocketService, IRemoteSocketServer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (RemoteSocketServer));

        #region events and members

        public event SocketPacketReceivedHandler SocketPacketReceived;

        public event EventHandler ClientConnected;
        public event EventHandler ClientDisconnected;
        public int ConnectedClients { get; private set; }

        private void OnSocketPacketReceived(string packet)
        {
            if (SocketPacketReceived != null)
            {
                SocketPacketReceived(packet);
            }
        }

        private void OnClientConnected()
        {
            if (ClientConnected != null)
            {
                ClientConnected(this, EventArgs.Empty);
            }
        }

        private void OnClientDisconnected()
        {
            if (ClientDisconnected != null)
            {
                ClientDisconnected(this, EventArgs.Empty);
            }
        }

        #endregion

        public RemoteSocketServer(ushort portNumber)
        {
            // The packet manager and its handler are set up before initServer starts the server,
            // since OnReceived uses them as soon as data arrives.
            packetManager = new SocketPacketManager("\r\n");
            packetManager.SocketPacketReceived += packetManager_SocketPacketReceived;
            ConnectedClients = 0;

            initServer(portNumber);
        }

        void packetManager_SocketPacketReceived(string packet, long connectionID)
        {
            // The connection ID is only logged, so subscribers cannot tell which client sent the
            // packet.
            OnSocketPacketReceived(packet);

            log.DebugFormat("received packet from {0}, content: {1}", connectionID, packet);
        }

        private void initServer(ushort portNumber)
        {
            server = new SocketServer(CallbackThreadType.ctWorkerThread, this);

            server.SocketBufferSize = 1024;
            server.MessageBufferSize = 2048;
            server.IdleCheckInterval = 0; // disable
            server.IdleTimeOutValue = 0;  // disable

            // IPAddress.Any listens on every local IPv4 interface at the given port.
            SocketListener nListener = server.AddListener("Commom Port - " + portNumber, new IPEndPoint(IPAddress.Any, portNumber));

            nListener.AcceptThreads = 3;
            nListener.BackLog = 100;
            nListener.EncryptType = EncryptType.etNone;
            nListener.CompressionType = CompressionType.ctNone;

            server.Start();
        }
        /// <summary>
        /// Send a string packet to all connected clients.
        /// </summary>
        /// <param name="packet">string packet content</param>
        public void SendSocketPacketToAll(string packet)
        {
            log.DebugFormat("sending socket packet to all: {0}", packet);

            // The packet is framed and encoded once, and the same buffer goes to every connection.
            byte[] bufferArray = Encoding.UTF8.GetBytes(packetManager.CreatePacket(packet));

            // The lock object is static, so sends are serialized across all instances of this
            // class, not only this one.
            lock (socketSendLockObject)
            {
                foreach (ISocketConnection client in server.GetConnections())
                {
                    client.BeginSend(bufferArray);
                }
            }
        }

        private static object socketSendLockObject = new object();
        private object clientCountLockObject = new object();

        public override void OnConnected(ConnectionEventArgs e)
        {
            // update the monitor
            lock (clientCountLockObject)
            {
                // The count changes under clientCountLockObject, which OnDisconnected also takes,
                // so concurrent connects and disconnects don't lose updates.
                ConnectedClients += 1;
            }
            OnClientConnected();

            // Only server-side connections are handled; a connection whose host is a client throws
            // NotImplementedException, as in OnSent and OnReceived.
            if (e.Connection.Host.HostType == HostType.htServer)
            {
               // first packet to send -  TUTAJ NIC NIE WYSYLAM
                e.Connection.BeginReceive();
            }
            else
            {
                throw new NotImplementedException();
            }

            log.InfoFormat("Socket client connected {0}", e.Connection.ConnectionId);
        }

        public override void OnSent(MessageEventArgs e)
        {
            if (e.Connection.Host.HostType == HostType.htServer)
            {
                // Reading resumes on the connection only after a send that the library does not
                // flag as SentByServer.
                if (!e.SentByServer)
                {
                    e.Connection.BeginReceive();
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        private SocketServer server;
        private SocketPacketManager packetManager;

        public override void OnReceived(MessageEventArgs e)
        {
            if (e.Connection.Host.HostType == HostType.htServer)
            {
                // Each buffer is decoded as UTF-8 on its own and handed over with its connection
                // ID, then the next receive is armed right away so reading on that connection
                // continues.
                packetManager.NewDataReceived(Encoding.UTF8.GetString(e.Buffer), e.Connection.ConnectionId);
                e.Connection.BeginReceive();
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        public override void OnDisconnected(ConnectionEventArgs e)
        {
            lock (clientCountLockObject)
            {
                // A disconnect with the count already at 0 is logged as an error and raises no
                // event, so the count never goes negative; the event fires while the lock is still
                // held.
                if (ConnectedClients > 0)
                {
                    // update the monitor
                    ConnectedClients -= 1;
                    OnClientDisconnected();

                    log.InfoFormat("Socket client disconnected {0}", e.Connection.ConnectionId);
                }
                else
                {
                    log.Error("client disconnected but was not connected first");
                }
            }
        }

        public override void OnException(ExceptionEventArgs e)
        {
            // Exceptions are only logged; connections are neither closed nor counted down here.
            log.Error("Socket server exception", e.Exception);
        }

    }
}
