using System;
using log4net;

namespace CommonLib.SyretiaSerialProtocol
{
    public delegate void APPacketReceivedHandler(APPacket packet);

    /// <summary>
    /// The AP engine of a T03 receiver: bytes from the port are framed by APProtocol and parsed
    /// into APPackets, and APPackets are sent framed by APProtocol.CreateRSPacket.
    /// </summary>
    public class Engine
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Engine));

        private ICommunicationPort port;
        private APProtocol protocol;

        public event APPacketReceivedHandler PacketReceived;

        public Engine(ICommunicationPort port)
        {
            this.port = port;
            protocol = new APProtocol(protocolPacketReceived, protocolErrorIndicator);
            this.port.Handler = protocol.NewByteArray;
        }

        public void SendPacket(APPacket packet)
        {
            log.DebugFormat("Sending packet: {0}", packet);
            byte[] data = protocol.CreateRSPacket(packet);
            port.SendData(data, data.Length);
        }

        private void protocolPacketReceived(byte[] packet, int size)
        {
            // The protocol reuses its buffer, and the payload parsers check the length up to the
            // end of the array, so exactly size bytes are copied first.
            byte[] data = new byte[size];
            Array.Copy(packet, data, size);
            APPacket apPacket;
            try
            {
                apPacket = new APPacket(data, 0);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Cannot parse packet {0}: {1}", ArrayUtils.ArrayToHexString(data), ex.Message);
                return;
            }
            log.DebugFormat("Received packet: {0}", apPacket);
            OnPacketReceived(apPacket);
        }

        private void protocolErrorIndicator(ProtocolError error, byte[] payload, int size, params int[] errorData)
        {
            log.ErrorFormat("Protocol error {0}: {1} {2}", error, ArrayUtils.ArrayToHexString(payload, size, " "), ArrayUtils.ArrayToIntString(errorData, ", "));
        }

        private void OnPacketReceived(APPacket packet)
        {
            if (PacketReceived != null)
            {
                PacketReceived(packet);
            }
        }
    }
}
