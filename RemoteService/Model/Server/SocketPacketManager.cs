/*
 * Splits each connection's incoming text into delimiter-terminated packets, buffering the
 * remainder for each connection. Packets are raised as events after the buffer lock is released.
 */
using System;
using System.Collections.Generic;

namespace RemoteService.Model.Server
{
    /// <summary>
    /// Cuts each connection's text stream into packets at the delimiter. An unfinished packet
    /// waits in its connection's buffer for the rest.
    /// </summary>
    public class SocketPacketManager
    {
        private string delimiter;
        /// <summary>
        /// Keyed by connection ID; entries are never removed here.
        /// </summary>
        private Dictionary<long, string> buffers = new Dictionary<long, string>();

        public event SocketPakcetReceivedHandler SocketPacketReceived;

        public SocketPacketManager(string delimiter)
        {
            this.delimiter = delimiter;
        }

        public void NewDataReceived(string data, long connectionID)
        {
            List<string> packets = new List<string>();
            // The lock keeps concurrent calls for the same connection from interleaving their
            // buffer updates.
            lock (buffers)
            {
                string buffer;
                // A new connection leaves buffer null, and null plus data is just data.
                buffers.TryGetValue(connectionID, out buffer);
                buffer += data;
                int end;
                // The delimiter must be non-empty, because an empty one is found at index 0
                // forever. For example, with delimiter "|", the text "a|b|c" yields "a" and "b"
                // and keeps "c".
                while ((end = buffer.IndexOf(delimiter, StringComparison.Ordinal)) >= 0)
                {
                    packets.Add(buffer.Substring(0, end));
                    buffer = buffer.Substring(end + delimiter.Length);
                }
                buffers[connectionID] = buffer;
            }
            // Raising events outside the lock lets handlers call back in without blocking other
            // connections.
            foreach (string packet in packets)
            {
                OnSocketPacketReceived(packet, connectionID);
            }
        }

        /// <summary>
        /// The packet text must not contain the delimiter, or the receiving side splits it.
        /// </summary>
        public string CreatePacket(string packet)
        {
            return packet + delimiter;
        }

        private void OnSocketPacketReceived(string packet, long connectionID)
        {
            if (SocketPacketReceived != null)
            {
                SocketPacketReceived(packet, connectionID);
            }
        }
    }
}
