/*
 * Typed XML-RPC proxy to the test server, built on the XML-RPC.NET client base. Each public call
 * names one remote procedure, and most of them first call checkSession. Each call then passes its
 * arguments to Invoke and casts the reply to the expected type: an int, a bool, a string, or a
 * struct such as ServerConfig, Test or Question. The constructor keeps the session id and agent id
 * given to it. It overrides the attribute's default address only when a URL is supplied.
 */
using CookComputing.XmlRpc;
using RemoteService.Model.Packets;
using RemoteService.Model.XmlRpc.Protocol;
using System;
using System.Collections.Generic;

namespace RemoteService.Model.XmlRpc
{
    [XmlRpcUrl("http://rpc-server.example/server")]
    public partial class Client : XmlRpcClientProtocol
    {
        private bool sessionEstablished = false;
        private string sid;
        private int agentId;

        /// <summary>
        /// A null url keeps the address taken from the class's XmlRpcUrl attribute.
        /// </summary>
        public Client(string url, string sid, int agentId) : base()
        {
            if (url != null)
                this.Url = url;
            this.sid = sid;
            this.agentId = agentId;
        }

        [XmlRpcMethod("session_establish")]
        private int start(
            int sid,
            int agent_id)
        {
            return (int)Invoke("session_establish", new object[] {
                    sid,
                    agent_id});
        }

        /// <summary>
        /// Asynchronous form of session_establish. Pass the IAsyncResult it returns to EndStart,
        /// which casts the server's reply to int.
        /// </summary>
        [XmlRpcBegin("session_establish")]
        public IAsyncResult BeginStart(
            int sid,
            int agent_id,
            AsyncCallback callback,
            object asyncState)
        {
            return BeginInvoke("session_establish", new object[] {
                    sid,
                    agent_id}, callback, asyncState);
        }

        public int EndStart(IAsyncResult asyncResult)
        {
            return (int)EndInvoke(asyncResult);
        }

        [XmlRpcMethod("getConfiguration")]
        public ServerConfig GetConfiguration()
        {
            checkSession();
            // An empty argument array sends a call with no parameters. The reply struct is mapped
            // onto ServerConfig's public fields by the XML-RPC library.
            return (ServerConfig)Invoke("getConfiguration", new object[] { });
        }

        [XmlRpcMethod("client.session_close_request")]
        public bool CheckCloseRequest()
        {
            checkSession();
            // The server's bool reply is unboxed directly, so a reply of any other type throws
            // InvalidCastException.
            return (bool)Invoke("client.session_close_request", new object[] { });
        }

        /// <summary>
        /// There is no XmlRpcMethod attribute here; the procedure name is passed directly to
        /// Invoke.
        /// </summary>
        public string GetServerVersion()
        {
            checkSession();
            return (string)Invoke("server.version", new object[] { });
        }

        [XmlRpcMethod("client.subject_activity")]
        public void ReportActivity()
        {
            checkSession();
            Invoke("client.subject_activity", new object[] { });
        }

        [XmlRpcMethod("modules.subject_device.subject_connected")]
        public void SendReceiversInfo(ReceiversInfoPacket receiversInfoPacket)
        {
            checkSession();
            // The packet is sent as a single struct argument, and any reply value is discarded.
            Invoke("modules.subject_device.subject_connected", new object[] { receiversInfoPacket });
        }

        [XmlRpcMethod("modules.subject_device.set_receiver_changed_action")]
        public void SetReceiverChangedAction(ReceiversInfoPacket receiversInfoPacket)
        {
            checkSession();
            Invoke("modules.subject_device.set_receiver_changed_action", new object[] { receiversInfoPacket });
        }

        [XmlRpcMethod("modules.subject_device.get_action")]
        public ReceiverState GetDeviceState()
        {
            checkSession();
            // Despite the method name, this calls the get_action procedure, and its reply is cast
            // to ReceiverState.
            return (ReceiverState)Invoke("modules.subject_device.get_action", new object[] { });
        }

        [XmlRpcMethod("test.get_by_id")]
        public Test GetTest(int testId)
        {
            checkSession();
            return (Test)Invoke("test.get_by_id", new object[] { testId });
        }

        [XmlRpcMethod("test.get_current")]
        public int TestGetCurrent()
        {
            checkSession();
            // An id of 0 means no current test, which is how XmlRpcPacketListener reads it.
            return (int)Invoke("test.get_current", new object[] { });
        }

        [XmlRpcMethod("test.get_state")]
        public TestState TestGetState(int testId)
        {
            checkSession();
            return (TestState)Invoke("test.get_state", new object[] { testId });
        }

        [XmlRpcMethod("test.check_presence_mode")]
        public bool CheckPresenceMode(int testId)
        {
            checkSession();
            return (bool)Invoke("test.check_presence_mode", new object[] { testId });
        }

        [XmlRpcMethod("question.get_current")]
        public Question QuestionGetCurrent(int testId)
        {
            checkSession();
            return (Question)Invoke("question.get_current", new object[] { testId });
        }

        [XmlRpcMethod("modules.subject_device.send_login")]
        public bool RemotesSendLogin(int testId, List<LoginPacket> logins)
        {
            checkSession();
            // The whole list goes as one array argument, so several logins could share one call.
            // The bool tells whether the server accepted them.
            return (bool)Invoke("modules.subject_device.send_login", new object[] { testId, logins });
        }

        [XmlRpcMethod("modules.subject_device.send_answer")]
        public bool RemotesAddAnswers(int testId, List<AnswerPacket> packets)
        {
            checkSession();
            // The packets are sent as an array of structs, each carrying the public properties of
            // AnswerPacket.
            return (bool)Invoke("modules.subject_device.send_answer", new object[] { testId, packets });
        }

        [XmlRpcMethod("modules.subject_device.register")]
        public bool RegisterRemote(int remoteId)
        {
            checkSession();
            return (bool)Invoke("modules.subject_device.register", new object[] { remoteId });
        }

        /// <summary>
        /// Unlike the other calls, this skips checkSession. The reply must be an array, or the cast
        /// throws InvalidCastException.
        /// </summary>
        internal List<Shadow> GetServerLogs()
        {
            return convertToShadows((object[])Invoke("getShadows@"));
        }

        /// <summary>
        /// Only elements that are themselves arrays become Shadow entries, and any other element is
        /// skipped. An empty reply, or one with no nested arrays, gives an empty list.
        /// </summary>
        private List<Shadow> convertToShadows(object[] arr)
        {
            List<Shadow> output = new List<Shadow>();
            foreach (object x in arr)
            {
                if (x is object[])
                {
                    output.Add(new Shadow((object[])x));
                }
            }
            return output;
        }
    }
}
