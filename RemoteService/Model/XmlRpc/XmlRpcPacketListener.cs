/*
 * Bridges the local receivers and the XML-RPC test server, driven by a one-second timer. While
 * disconnected, every third tick tries to connect: it loads the settings, creates a Client,
 * fetches the ServerConfig and reports activity. While connected, the tick counter is checked
 * against the server-given intervals. These decide when to report activity, when to poll the
 * current test and question and set the receivers to match, and when to check for a close request.
 * Configuration changes and incoming remote packets are forwarded only while connected. Repeated
 * failed ticks drop back to the disconnected state.
 */
using CommonLib;
using log4net;
using RemoteService.Model.Packets;
using RemoteService.Model.XmlRpc.Protocol;
using RemoteService.Model.XmlRpc.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RemoteService.Model.XmlRpc
{
    public class XmlRpcPacketListener
    {

        private static readonly ILog log = LogManager.GetLogger(typeof(XmlRpcPacketListener));

        private ModelInstance model;
        private CommonParameters commonParams;
        private ServerConfig serverConfig;
        private Client client;
        /// <summary>
        /// These remember the previous poll, so receivers are reconfigured only when the test
        /// state, login period or question changes.
        /// </summary>
        private Question lastQuestion;
        private bool wasLoginPeriod;
        /// <summary>
        /// Refreshed by each poll of the current test. While it is 0, incoming remote packets are
        /// dropped.
        /// </summary>
        private int testId;
        private TestState lastTestState = TestState.Undefined;
        
        public event EventHandler Connected;
        public event EventHandler Disconnected;

        /// <summary>
        /// The timer starts before the subscription is made. With counter starting at 0, the first
        /// connection attempt comes on the third tick, about three seconds later.
        /// </summary>
        public XmlRpcPacketListener(ModelInstance model)
        {
            this.model = model;
            initTimer();
            model.ReceiverManagerInstance.ConfigurationChanged += ReceiverManagerInstance_ConfigurationChanged;
        }

        /// <summary>
        /// When disconnected, the change is only logged. The current configuration is sent anyway
        /// right after the next successful connect.
        /// </summary>
        void ReceiverManagerInstance_ConfigurationChanged(object sender, EventArgs e)
        {
            if (!IsConnected)
            {
                log.Debug("received ConfigurationChanged when not connected to server");
                return;
            }
            sendNewConfigurationToServer();
        }

        private void sendNewConfigurationToServer()
        {
            ReceiversInfoPacket receiverInfo = model.ReceiverManagerInstance.GetReceiversInfo();
            log.Debug("configuration changed: " + receiverInfo);
            // Errors are logged and swallowed, and they do not count toward connectionProblems.
            try {
                client.SetReceiverChangedAction(receiverInfo);
            } catch (Exception ex) {
                log.Error("cannot set receiver_changed action", ex);
            }
        }

        private const int connectInterval = 3;//co tyle okresow timera probuje sie polaczyc
        private const int maxConnectionProblems = 5;//po tylu polaczeniach nieudanych wroc do trybu niepolaczonego
        private bool isConnected;
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }

            // Events fire only on an actual change, so repeated false assignments from failed
            // attempts raise no Disconnected events.
            private set
            {
                if (value == isConnected) return;
                isConnected = value;
                if (value)
                {
                    if (Connected != null) Connected(this, EventArgs.Empty);
                }
                else
                {
                    if (Disconnected != null) Disconnected(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// If the settings file cannot be loaded, the method returns without touching IsConnected.
        /// Invalid settings, or any exception while creating the client and making its first calls,
        /// leave it false.
        /// </summary>
        private void connect()
        {
            try {
                commonParams = CommonParameters.LoadFromFile();
            } catch (Exception ex) {
                log.Error("cannot load common parameters", ex);
                return;
            }
            if (commonParams.IsValid())
            {
                log.InfoFormat("connection attempt to {0}", commonParams.GetUrl());
                try {
                    initClient();
                    // This is set only after initClient succeeds, so serverConfig is in place
                    // before the tick code divides by its intervals.
                    IsConnected = true;
                } catch (Exception ex) {
                    log.Error("Cannot initialize the client", ex);
                    IsConnected = false;
                }
            }
            else
            {
                log.Error("Common parameters are invalid");
                IsConnected = false;
            }
        }

        /// <summary>
        /// Only the flag is cleared. The old client and serverConfig stay until the next connect
        /// replaces them.
        /// </summary>
        private void disconnect()
        {
            IsConnected = false;
        }


        System.Timers.Timer timer;
        int counter;
        int connectionProblems = 0;
        private void initTimer()
        {
            // Elapsed is raised on a thread-pool thread, so all server calls and receiver updates
            // run off the thread that created the listener.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += timer_Elapsed;
            timer.Enabled = true;
            counter = 0;
        }

        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Disabling the timer during the handler keeps ticks from overlapping when server
            // calls take longer than a second. It is re-enabled at the end.
            timer.Enabled = false;
            // The counter keeps running across connects and disconnects, so the interval checks
            // below use the overall tick count.
            counter++;
            // With connectInterval 3, attempts fall on counters 3, 6, 9 and so on until one
            // succeeds.
            if (!IsConnected && counter % connectInterval == 0)
            {
                connect();
                if (IsConnected)
                {
                    // Sent right after connecting so the server learns the receiver setup,
                    // including changes that arrived while disconnected.
                    sendNewConfigurationToServer();
                    log.Info("Connected");
                }
            }
            if (IsConnected)
            {
                try
                {
                    // Intervals count one-second ticks, so with ActivityReportInterval 5 activity
                    // is reported at counters 5, 10 and 15.
                    if (counter % serverConfig.ActivityReportInterval == 0)
                    {
                        client.ReportActivity();
                    }
                    if (counter % serverConfig.TestGetCurrentInterval == 0)
                    {
                        handleGetCurrent();
                    }
                    if (counter % serverConfig.ModulesGetActionInterval == 0)
                    {
                        handleGetAction();
                    }
                    // The count is reset only when every call in the tick succeeds, so only
                    // consecutive failing ticks add up.
                    connectionProblems = 0;
                }
                catch (Exception ex)
                {
                    model.OnCommunicationError(ModelError.XmlRpcCommunicationError, ex);
                    log.Error("Communication error:", ex);
                    connectionProblems++;
                    // The check uses >, so with maxConnectionProblems 5 the sixth consecutive
                    // failing tick disconnects.
                    if (connectionProblems > maxConnectionProblems)
                    {
                        connectionProblems = 0;
                        disconnect();
                    }
                }
            }
            timer.Enabled = true;
        }

        private void initClient()
        {
            // Sid and AgentId come from the command-line parameters. GetConfiguration and
            // ReportActivity run at once, so an unreachable server fails inside connect's try
            // block.
            client = new Client(commonParams.GetUrl(), ModelInstance.CmdParamsInstance.Sid, ModelInstance.CmdParamsInstance.AgentId);
            serverConfig = client.GetConfiguration();
            client.ReportActivity();
        }

        /// <summary>
        /// Each poll takes one of three paths. With no test (id 0), it does nothing. In presence
        /// mode, it puts the receivers into the login period. Otherwise, it disables the receivers
        /// when the state changes to anything but Executed, and during Executed it pushes a new
        /// question only when it differs from the last one.
        /// </summary>
        private void handleGetCurrent()
        {
            testId = client.TestGetCurrent();
            // Returning here also skips the wasLoginPeriod update at the end.
            if (testId == 0) { return; }
            Test test = client.GetTest(testId);
            bool presenceMode = client.CheckPresenceMode(testId); 
            if (presenceMode)
            {
                log.Debug("starting login phase");
                // This runs on every poll while presence mode lasts, not only when it starts.
                remotesLogin(test.Multichoice);
                // Clearing lastQuestion makes the current question be sent again once execution
                // resumes.
                lastQuestion = null;
            }
            else
            {
                TestState testState = client.TestGetState(testId);
                // Leaving the login period also counts as a change. Leaving it into a state other
                // than Executed therefore disables the receivers even when the test state itself
                // has not changed.
                if (testState != lastTestState || presenceMode != wasLoginPeriod)
                {
                    if (testState != TestState.Executed)
                    {
                        log.DebugFormat("TestStateChanged to {0}, disabling remotes", testState);
                        remotesDisable();
                        lastQuestion = null;
                    }
                    lastTestState = testState;
                }
                if (testState == TestState.Executed)
                {
                    Question question = client.QuestionGetCurrent(testId);
                    // The comparison uses Question's Equals, so receivers are reconfigured only
                    // when the server's current question changes.
                    if (!question.Equals(lastQuestion))
                    {
                        log.Debug("Question changed");
                        remotesSetQuestion(question, test.Multichoice);
                    }
                    lastQuestion = question;
                }
            }
            wasLoginPeriod = presenceMode;
        }

        private void handleGetAction()
        {
            if (client.CheckCloseRequest())
            {
                model.OnTerminateRequest(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds a single-question ABC state, and MultiAnswer is on when more than one answer is
        /// correct. It is also forced on for a multichoice test when any T02 receiver is connected.
        /// For example, one correct answer, a multichoice test and one T02 give MultiAnswer true.
        /// </summary>
        private void remotesSetQuestion(Question question, bool preferMultiChoiceForT02)
        {
            ReceiverState receiverState = new ReceiverState();
            receiverState.TestMode = ReceiverTestMode.TestSingleQuestion;
            receiverState.QuestionNumber = question.QuestionNumber;
            receiverState.NumberOfPossibleAnswers = question.AnswerQuantity;
            receiverState.AnswerMode = ReceiverAnswerMode.Abc;
            receiverState.MultiAnswer = question.CorrectAnswerQuantity > 1;
            log.Debug("setting new state: " + receiverState);
            ReceiversInfoPacket receiversInfo = model.ReceiverManagerInstance.GetReceiversInfo();
            if (preferMultiChoiceForT02)
            {
                int t02TypeCount = receiversInfo.ConnectedReceivers.Where(x => x == ReceiverType.T02).Count();
                if (t02TypeCount > 0)
                {
                    receiverState.MultiAnswer = true;
                }
            }
            model.ReceiverManagerInstance.SetReceiverState(receiverState);
        }

        private void remotesDisable()
        {
            // Only TestMode is set, and the other ReceiverState fields keep their defaults.
            ReceiverState receiverState = new ReceiverState();
            receiverState.TestMode = ReceiverTestMode.NoTest;
            model.ReceiverManagerInstance.SetReceiverState(receiverState);
        }

        private void remotesLogin(bool setMultiChoice)
        {
            ReceiverState receiverState = new ReceiverState();
            receiverState.TestMode = ReceiverTestMode.LoginPeriod;
            receiverState.MultiAnswer = setMultiChoice;
            model.ReceiverManagerInstance.SetReceiverState(receiverState);
        }

        /// <summary>
        /// Forwards packets from the remotes to the server. A login first registers the remote by
        /// its serial number and then sends the login, while an answer is sent directly. Other
        /// packet types are ignored. Failures are logged and reported to the model, but unlike
        /// timer failures they do not count toward disconnecting.
        /// </summary>
        public void OnRemotePacketReceived(IRemotePacket packet)
        {
            if (!IsConnected) return;
            if (testId == 0) {
                log.Debug("no valid test ID when received the packet");
                return;
            }
            if (log.IsDebugEnabled) SimpleLog.LogPacket(packet);
            try
            {
                if (packet is LoginPacket)
                {
                    client.RegisterRemote((int)packet.RemoteSerialNumber);
                    bool accepted = client.RemotesSendLogin(testId, new List<LoginPacket>() { (LoginPacket)packet });
                    if (!accepted) log.Debug("server didn't accept login");
                }
                else if (packet is AnswerPacket)
                {
                    bool accepted = client.RemotesAddAnswers(testId, new List<AnswerPacket>() { (AnswerPacket)packet });
                    if (!accepted) log.Debug("server didn't accept answer");
                }
            }
            catch (Exception ex)
            {
                log.Error("cannot send packet to xmlRpc server", ex);
                model.OnCommunicationError(ModelError.XmlRpcCommunicationError, ex);
            }
        }
    }
}
