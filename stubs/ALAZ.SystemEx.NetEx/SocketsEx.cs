// Small stand-in for the ALAZ.SystemEx.NetEx socket library, written for this project with only
// the members the program calls: a plain TCP server on System.Net.Sockets, callbacks on pool threads.

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ALAZ.SystemEx.NetEx.SocketsEx
{
    public enum CallbackThreadType
    {
        ctWorkerThread
    }

    public enum HostType
    {
        htServer
    }

    public enum EncryptType
    {
        etNone
    }

    public enum CompressionType
    {
        ctNone
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ISocketConnection Connection { get; internal set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public ISocketConnection Connection { get; internal set; }
        public byte[] Buffer { get; internal set; }
        public bool SentByServer { get; internal set; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
    }

    public abstract class BaseSocketService
    {
        public abstract void OnConnected(ConnectionEventArgs e);
        public abstract void OnSent(MessageEventArgs e);
        public abstract void OnReceived(MessageEventArgs e);
        public abstract void OnDisconnected(ConnectionEventArgs e);
        public abstract void OnException(ExceptionEventArgs e);
    }

    public interface ISocketConnection
    {
        long ConnectionId { get; }
        SocketServer Host { get; }
        void BeginReceive();
        void BeginSend(byte[] buffer);
    }

    public class SocketListener
    {
        internal IPEndPoint EndPoint { get; set; }
        public int AcceptThreads { get; set; }
        public int BackLog { get; set; }
        /// <summary>
        /// EncryptType and CompressionType are stored but never read in this stub, so bytes always
        /// go over the socket exactly as given, unlike ALAZ, where a listener with encryption or
        /// compression set transforms each message.
        /// </summary>
        public EncryptType EncryptType { get; set; }
        public CompressionType CompressionType { get; set; }
    }

    public class SocketServer
    {
        private readonly List<SocketListener> listeners = new List<SocketListener>();
        private readonly List<ISocketConnection> connections = new List<ISocketConnection>();
        private readonly BaseSocketService service;
        private long lastConnectionId;

        public SocketServer(CallbackThreadType callbackThreadType, BaseSocketService socketService)
        {
            service = socketService;
            SocketBufferSize = 1024;
        }

        public HostType HostType
        {
            get { return HostType.htServer; }
        }

        public int SocketBufferSize { get; set; }
        public int MessageBufferSize { get; set; }
        /// <summary>
        /// This stub never reads IdleCheckInterval or IdleTimeOutValue, so a silent connection
        /// stays open until the peer closes it or a socket call fails, unlike ALAZ, which checks
        /// connections at that interval and closes the ones idle past the timeout.
        /// </summary>
        public int IdleCheckInterval { get; set; }
        public int IdleTimeOutValue { get; set; }

        public SocketListener AddListener(string name, IPEndPoint localEndPoint)
        {
            SocketListener listener = new SocketListener { EndPoint = localEndPoint, AcceptThreads = 1, BackLog = 100 };
            listeners.Add(listener);
            return listener;
        }

        public void Start()
        {
            foreach (SocketListener listener in listeners)
            {
                Socket socket = new Socket(listener.EndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(listener.EndPoint);
                socket.Listen(listener.BackLog);
                new Thread(delegate() { AcceptLoop(socket); }) { IsBackground = true }.Start();
            }
        }

        public ISocketConnection[] GetConnections()
        {
            lock (connections)
            {
                return connections.ToArray();
            }
        }

        private void AcceptLoop(Socket listenSocket)
        {
            while (true)
            {
                try
                {
                    SocketConnection connection = new SocketConnection(this, listenSocket.Accept(), Interlocked.Increment(ref lastConnectionId));
                    lock (connections)
                    {
                        connections.Add(connection);
                    }
                    ConnectionEventArgs e = new ConnectionEventArgs { Connection = connection };
                    Post(delegate { service.OnConnected(e); });
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                    Thread.Sleep(100);
                }
            }
        }

        internal void Remove(SocketConnection connection)
        {
            lock (connections)
            {
                connections.Remove(connection);
            }
            ConnectionEventArgs e = new ConnectionEventArgs { Connection = connection };
            Post(delegate { service.OnDisconnected(e); });
        }

        internal void RaiseMessage(MessageEventArgs e)
        {
            Action<MessageEventArgs> handler = e.SentByServer ? (Action<MessageEventArgs>)service.OnSent : service.OnReceived;
            Post(delegate { handler(e); });
        }

        internal void RaiseException(Exception ex)
        {
            try
            {
                if (!(ex is ThreadAbortException))
                {
                    service.OnException(new ExceptionEventArgs { Exception = ex });
                }
            }
            catch (Exception)
            {
            }
        }

        private void Post(Action callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    callback();
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            });
        }
    }

    internal class SocketConnection : ISocketConnection
    {
        private readonly Socket socket;
        private readonly Queue<byte[]> sendQueue = new Queue<byte[]>();
        private int receiving;
        private int closed;

        public SocketConnection(SocketServer host, Socket socket, long connectionId)
        {
            Host = host;
            ConnectionId = connectionId;
            this.socket = socket;
        }

        public long ConnectionId { get; private set; }
        public SocketServer Host { get; private set; }

        public void BeginReceive()
        {
            if (closed == 1 || Interlocked.Exchange(ref receiving, 1) == 1)
            {
                return;
            }
            byte[] buffer = new byte[Math.Max(1, Host.SocketBufferSize)];
            try
            {
                socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, ReceiveDone, buffer);
            }
            catch (Exception ex)
            {
                Close(ex);
            }
        }

        private void ReceiveDone(IAsyncResult ar)
        {
            try
            {
                int count = socket.EndReceive(ar);
                if (count <= 0)
                {
                    Close(null);
                    return;
                }
                byte[] data = new byte[count];
                Array.Copy((byte[])ar.AsyncState, data, count);
                Interlocked.Exchange(ref receiving, 0);
                Host.RaiseMessage(new MessageEventArgs { Connection = this, Buffer = data });
            }
            catch (Exception ex)
            {
                Close(ex);
            }
        }

        public void BeginSend(byte[] buffer)
        {
            lock (sendQueue)
            {
                if (closed == 1 || buffer == null)
                {
                    return;
                }
                sendQueue.Enqueue(buffer);
                if (sendQueue.Count > 1)
                {
                    return;
                }
            }
            ThreadPool.QueueUserWorkItem(delegate { SendQueued(buffer); });
        }

        private void SendQueued(byte[] buffer)
        {
            while (buffer != null)
            {
                try
                {
                    for (int sent = 0; sent < buffer.Length; )
                    {
                        sent += socket.Send(buffer, sent, buffer.Length - sent, SocketFlags.None);
                    }
                }
                catch (Exception ex)
                {
                    Close(ex);
                    return;
                }
                Host.RaiseMessage(new MessageEventArgs { Connection = this, Buffer = buffer, SentByServer = true });
                lock (sendQueue)
                {
                    sendQueue.Dequeue();
                    buffer = closed == 1 || sendQueue.Count == 0 ? null : sendQueue.Peek();
                }
            }
        }

        private void Close(Exception error)
        {
            if (Interlocked.Exchange(ref closed, 1) == 1)
            {
                return;
            }
            if (error != null)
            {
                Host.RaiseException(error);
            }
            socket.Close();
            Host.Remove(this);
        }
    }
}
