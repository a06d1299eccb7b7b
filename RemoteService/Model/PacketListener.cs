/*
 * Connects the socket server to the receiver model. JSON text from socket clients is parsed,
 * dispatched by its SocketPacketType to the receiver manager or to model events, and answered by
 * broadcasting JSON to every client. Packets from receivers, the terminating notice and
 * device-count changes go out the same way, through SendSocketPacketToAll. Parse and handling
 * failures are logged and broadcast as an ErrorIndicationPacket instead of being thrown back into
 * the socket server.
 */
using System;
using System.Collections.Generic;
using RemoteService.Model.Server;
using RemoteService.Model.Packets;
using System.Web.Script.Serialization;
using log4net;

namespace RemoteService.Model
{
    public class PacketListener
    {
        IRemoteSocketServer socketServer;
        ReceiverManager receiverManager;
        JavaScriptSerializer serializer;
        ModelInstance model; 

        /// <summary>
        /// With a null server the constructor returns before the serializer is created or any event
        /// is subscribed, so the sending methods have nothing to work with on such an instance.
        /// </summary>
        public PacketListener(IRemoteSocketServer socketServer, ModelInstance model)
        {
            if (socketServer == null) //For Testing purposes
                return;
            serializer = new JavaScriptSerializer();
            this.socketServer = socketServer;
            this.model = model;
            // The receiver manager is read from the model, so a non-null server requires a
            // non-null model.
            receiverManager = model.ReceiverManagerInstance;

            this.socketServer.SocketPacketReceived += new SocketPacketReceivedHandler(socketServer_SocketPacketReceived);
            receiverManager.HandledDevicesCountChanged += new EventHandler(receiverManager_HandledDevicesCountChanged);
        }

        /// <summary>
        /// Any change in the number of handled devices is announced as a MaxRemoteChanged packet
        /// with no payload.
        /// </summary>
        void receiverManager_HandledDevicesCountChanged(object sender, EventArgs e)
        {
            SendSocketPacketToClients(new EmptyPayloadPacket(SocketPacketType.MaxRemoteChanged));
        }

        void socketServer_SocketPacketReceived(string packet)
        {
            Dictionary<string, Object> packetObject = null;
            try
            {
                // The cast also fails for valid JSON whose top level is an array or a bare value.
                // That failure is caught below just like malformed text. The JSON literal null
                // gets through here and is rejected by the next check.
                packetObject = (Dictionary<string, Object>)serializer.DeserializeObject(packet);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Received socket packet that cannot deserialized: {0}, error: {1}", packet, ex.Message);
                SendErrorIndicationToClients(ErrorIndicationType.WrongPacketReceived, ex.Message);
                return;
            }

            // The type field must have come out of the serializer as an int, so a packet such as
            // {"SocketPacketType":"NewState"} with a quoted name is rejected here.
            if (packetObject == null || !packetObject.ContainsKey("SocketPacketType") || !(packetObject["SocketPacketType"] is int))
            {
                string message = String.Format("Received socket packet that cannot be identified: {0}", packet);
                log.Error(message);
                SendErrorIndicationToClients(ErrorIndicationType.WrongPacketReceived, message);
                return;
            }
            // Casting to the enum accepts any int. Values with no matching member fall through to
            // the default branch.
            SocketPacketType type = (SocketPacketType)packetObject["SocketPacketType"];

            log.InfoFormat("Received socket packet: {0}", type);

            try
            {
                switch (type)
                {
                    case SocketPacketType.NewState:
                        // ConvertToType maps the dictionary's entries onto the packet's
                        // properties. An entry of the wrong type throws and lands in the catch
                        // below.
                        ReceiverStatePacket statePacket = serializer.ConvertToType<ReceiverStatePacket>(packetObject);
                        bool result = receiverManager.SetReceiverState(statePacket);
                        if (result)
                            log.DebugFormat("setting new state succeeded: {0}", statePacket);
                        else
                        {
                            // A false result means at least one receiver did not take the new
                            // state. The clients are told, but the packet is not retried.
                            SendErrorIndicationToClients(ErrorIndicationType.CannotSetReceiverState, "Cannot set new state on one or more receivers");
                            log.ErrorFormat("setting new state failed: {0}", statePacket);
                        }
                        break;
                    case SocketPacketType.ShowWindow:
                        model.OnShowWindowRequest(this, EventArgs.Empty);
                        break;
                    case SocketPacketType.HideWindow:
                        model.OnHideWindowRequest(this, EventArgs.Empty);
                        break;
                    case SocketPacketType.Terminate:
                        model.OnTerminateRequest(this, EventArgs.Empty);
                        break;
                    case SocketPacketType.ChangeLanguagePacket:
                        ChangeLanguagePacket languagePacket = serializer.ConvertToType<ChangeLanguagePacket>(packetObject);

                        if (!languagePacket.IsCultureSupported())
                        {
                            SendErrorIndicationToClients(ErrorIndicationType.UnsupportedLanguageInfoReceived, "Unsupported Culture Code:" + languagePacket.CultureCode);
                            // An unsupported culture code returns before the model is asked to
                            // change language.
                            return;
                        }
                        model.OnChangeLanguageRequest(languagePacket.GetCultureInfo());
                        break;
                    case SocketPacketType.RemoteServiceInfoRequest:
                        SendSocketPacketToClients(new RemoteServiceInfoPacket());
                        break;
                    case SocketPacketType.ReceiversInfoRequest:
                        SendSocketPacketToClients(ModelInstance.Instance.ReceiverManagerInstance.GetReceiversInfo());
                        break;
                    case SocketPacketType.PingRequest:
                        SendSocketPacketToClients(new EmptyPayloadPacket(SocketPacketType.PingResponse));
                        break;
                    // An unhandled type is only logged: unlike the other failures, no error
                    // indication is sent to the clients.
                    default:
                        log.ErrorFormat("Socket packet {0} cannot be handled", type);
                        return;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Socket packet {0} cannot be deserialized. Error: {1}, value: {2}", type, ex.Message, packet);
                SendErrorIndicationToClients(ErrorIndicationType.WrongPacketReceived, ex.Message);
                return;
            }
        }

        public void OnTerminating()
        {
            EmptyPayloadPacket packet = new EmptyPayloadPacket(SocketPacketType.Terminating);
            string json = serializer.Serialize(packet);
            socketServer.SendSocketPacketToAll(json);
        }

        /// <summary>
        /// The serializer writes the public properties of the packet's runtime type. So a
        /// PresencePacket or TeacherPacket goes out with its SocketPacketType as well as its remote
        /// fields. The per-packet log line is built only when debug logging is on.
        /// </summary>
        public void OnRemotePacketReceived(IRemotePacket packet) 
        {
            if (log.IsDebugEnabled)
                SimpleLog.LogPacket(packet);
            string json = serializer.Serialize(packet);
            socketServer.SendSocketPacketToAll(json);
        }

        void SendSocketPacketToClients(ISocketPacket packet)
        {
            string json = serializer.Serialize(packet);
            socketServer.SendSocketPacketToAll(json);
        }

        /// <summary>
        /// Errors are broadcast to all connected clients, not only to the one that sent the bad
        /// packet.
        /// </summary>
        void SendErrorIndicationToClients(ErrorIndicationType errorType, string message)
        {
            ErrorIndicationPacket packet = new ErrorIndicationPacket() 
            {
                ErrorType = errorType,
                Message = message
            };
            string json = serializer.Serialize(packet);
            socketServer.SendSocketPacketToAll(json);
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(PacketListener));
    }
}
