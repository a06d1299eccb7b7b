/*
 * Holds the one model object that links the remote service to client applications, through either
 * a socket server or an XML-RPC listener, as chosen by the command-line parameters. The
 * constructor builds the receiver finder and manager, then creates one transport: in socket mode a
 * server on the configured port wrapped by a packet listener, otherwise an XML-RPC listener,
 * setting the other references to null. Connect and disconnect notifications from that transport
 * are raised again through the model's own events, and packets passed to OnRemotePacketReceived go
 * to whichever listener exists. ReceiverConfigInstance and CmdParamsInstance must be assigned
 * before Instance is first read, because the constructor uses both.
 */
using System;
using System.Globalization;
using ALAZ.SystemEx.NetEx;
using Common;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;
using RemoteService.Model.Server;
using RemoteService.Model.Status;
using RemoteService.Model.XmlRpc;

namespace RemoteService.Model
{
	public class ModelInstance
	{
        /// <summary>
        /// Set on the first read of Instance and returned unchanged on every later read.
        /// </summary>
        private static ModelInstance instance;

        #region Constructors

        /// <summary>
        /// Private, so the only way to obtain the model is through Instance.
        /// </summary>
        private ModelInstance()
        {
            ReceiverFinderInstance = ClassFactory.CreateReceiverFinder();
            ReceiverManagerInstance = new ReceiverManager();

            // The branch taken here decides which listener fields are null; ConnectedClients, the
            // terminate handler and OnRemotePacketReceived all depend on that split.
            if (SocketServerMode)
            {
                XmlRpcListenerInstance = null;

                // Start the server on the configured port and listen (Server mode)
                SocketServerInstance = ClassFactory.CreateSocketServer(ReceiverConfigInstance.PortNumber);
                PacketListenerInstance = new PacketListener(SocketServerInstance, this);

                // The transport's events are forwarded as they are, so subscribers to
                // ApplicationConnected receive the server as the sender rather than the model.
                SocketServerInstance.ClientConnected += OnApplicationConnected;
                SocketServerInstance.ClientDisconnected += OnApplicationDisconnected;
            }
            else
            {
                PacketListenerInstance = null;
                SocketServerInstance = null;

                // Start the XML-RPC and wait for connections
                XmlRpcListenerInstance = new XmlRpcPacketListener(this);
                XmlRpcListenerInstance.Connected += OnApplicationConnected;
                XmlRpcListenerInstance.Disconnected += OnApplicationDisconnected;
            }
            // Subscribing here in the constructor puts this handler first in the invocation list,
            // so the packet listener is told about termination before handlers that other code
            // adds later.
            this.TerminateRequest += ModelInstance_TerminateRequest;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// In XML-RPC mode there is no packet listener, so a terminate request does nothing here.
        /// </summary>
        void ModelInstance_TerminateRequest(object sender, EventArgs e)
        {
            if (PacketListenerInstance != null)
            {
                PacketListenerInstance.OnTerminating();
            }
        }
        #endregion

        #region Properties

        public static ModelInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ModelInstance();
                }
                return instance;
            }
        }

        public bool SocketServerMode
        {
            get
            {
                // Socket server mode applies whenever the parameters do not select the XML-RPC
                // version.
                return !CmdParamsInstance.IsXmlRpcVersion();
            }
        }

        public int ConnectedClients
        {
            get
            {
                if (SocketServerMode)
                {
                    return SocketServerInstance.ConnectedClients;
                }
                else
                {
                    // The XML-RPC listener reports only whether it is connected, so the count here
                    // is either 1 or 0.
                    return XmlRpcListenerInstance.IsConnected ? 1 : 0;
                }
            }
        }
        #endregion

        #region Helper properties
        
        private PacketListener PacketListenerInstance { get; set; }

        private XmlRpcPacketListener XmlRpcListenerInstance { get; set; }

        private IRemoteSocketServer SocketServerInstance { get; set; }

        public ReceiverFinder ReceiverFinderInstance { get; private set; }

        public ReceiverManager ReceiverManagerInstance { get; private set; }
        #endregion

        #region Events

        public event EventHandler ShowWindowRequest;
		
        public event EventHandler HideWindowRequest;

        public event EventHandler TerminateRequest;

	    public event EventHandler ApplicationConnected;

        public event EventHandler ApplicationDisconnected;

        public event ChangeLanguageHandler ChangeLanguageRequest;

        public event ModelErrorHandler CommunicationError;
        #endregion

        #region Event invocators

        /// <summary>
        /// Each invocator checks for null first, so raising an event that has no subscribers does
        /// nothing instead of throwing.
        /// </summary>
        public void OnApplicationConnected(object sender, EventArgs args)
        {
            if (ApplicationConnected != null)
            {
                ApplicationConnected(sender, args);
            }
        }

        public void OnApplicationDisconnected(object sender, EventArgs args)
        {
            if (ApplicationDisconnected != null)
            {
                ApplicationDisconnected(sender, args);
            }
        }

        public void OnCommunicationError(ModelError type, Exception e)
        {
            if (CommunicationError != null)
            {
                CommunicationError(type, e);
            }
        }

        public void OnShowWindowRequest(object sender, EventArgs args)
        {
            if (ShowWindowRequest != null)
            {
                ShowWindowRequest(sender, args);
            }
        }

        public void OnHideWindowRequest(object sender, EventArgs args)
        {
            if (HideWindowRequest != null)
            {
                HideWindowRequest(sender, args);
            }
        }

        public void OnTerminateRequest(object sender, EventArgs args)
        {
            if (TerminateRequest != null)
            {
                TerminateRequest(sender, args);
            }
        }

        public void OnChangeLanguageRequest(CultureInfo newCulture)
        {
            if (ChangeLanguageRequest != null)
            {
                ChangeLanguageRequest(newCulture);
            }
        }
        #endregion

        /// <summary>
        /// Static, and read by the constructor for the socket server port, so it must be set before
        /// the model is created.
        /// </summary>
        public static ReceiverConfig ReceiverConfigInstance { get; set; }

        public static CommandLineParameters CmdParamsInstance { get; set; }

        /// <summary>
        /// After construction only one of the two listeners is non-null, so each packet goes out
        /// only through the transport chosen at startup.
        /// </summary>
        public void OnRemotePacketReceived(IRemotePacket packet)
        {
            if (XmlRpcListenerInstance != null)
            {
                XmlRpcListenerInstance.OnRemotePacketReceived(packet);
            }
            if (PacketListenerInstance != null)
            {
                PacketListenerInstance.OnRemotePacketReceived(packet);
            }
        }
	}
}
