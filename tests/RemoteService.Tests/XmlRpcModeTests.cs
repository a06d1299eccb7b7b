/*
 * Runs the model in XML-RPC mode against a python3 testing-server process and checks the calls
 * that process records. Each model lives in its own AppDomain, so its ModelInstance statics start
 * fresh. The test drives it through an XmlRpcModelHarness proxy, which adds mocked receivers,
 * fakes key presses and reports receiver state as strings. Server behaviour is scripted with
 * stub.set, and the server's call log is read with CallsOf and MethodNames, usually after
 * stub.Clear so only calls caused by the next step count. Dispose unloads the domains, stops the
 * server and removes the settings file together with any directories created for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using CommonLib;
using CookComputing.XmlRpc;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.Model.Mockery;
using RemoteService.Model.T01;
using RemoteService.Model.T02;
using RemoteService.Model.XmlRpc.Settings;
using Xunit;

namespace RemoteService.Tests
{
    // Holds the XML-RPC-mode model in its own AppDomain, with mocked receivers joined as
    // ReceiverPresenter joins real ones.
    public class XmlRpcModelHarness : MarshalByRefObject
    {
        /// <summary>
        /// The receivers list and the engines list run in parallel: the index returned by Add
        /// selects the same receiver in both.
        /// </summary>
        private readonly List<IReceiver> receivers = new List<IReceiver>();
        private readonly List<object> engines = new List<object>();
        /// <summary>
        /// The counters are raised with Interlocked because the model's events may fire on other
        /// threads. The tests read them directly through the cross-domain proxy.
        /// </summary>
        public int ConnectedEvents, DisconnectedEvents, TerminateEvents;

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the proxy stays usable during long
        /// waits.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start()
        {
            // The first test expects session_establish to be called with 5 and 7, the values after
            // the colons here. These statics are set before the harness first uses Instance.
            ModelInstance.CmdParamsInstance = new CommandLineParameters(new string[] { "1:5", "2:7" });
            ModelInstance.ReceiverConfigInstance = new ReceiverConfig();
            ModelInstance.Instance.ApplicationConnected += delegate { Interlocked.Increment(ref ConnectedEvents); };
            ModelInstance.Instance.ApplicationDisconnected += delegate { Interlocked.Increment(ref DisconnectedEvents); };
            ModelInstance.Instance.TerminateRequest += delegate { Interlocked.Increment(ref TerminateEvents); };
        }

        public int ConnectedClients()
        {
            return ModelInstance.Instance.ConnectedClients;
        }

        public int AddT02()
        {
            MockedProtocolEngineT02 engine = new MockedProtocolEngineT02();
            return Add(new ReceiverT02(new ReceiverConfigItem("t02"), engine), engine);
        }

        public int AddT01()
        {
            MockedSerialPort port = new MockedSerialPort();
            return Add(new ReceiverT01(new ReceiverConfigItem("t01"), port), port);
        }

        private int Add(IReceiver receiver, object engine)
        {
            receivers.Add(receiver);
            engines.Add(engine);
            ModelInstance.Instance.ReceiverManagerInstance.AddReceiver(receiver);
            // This subscription is what carries fake key presses from the receiver to the model
            // and on to the server.
            receiver.RemotePacketReceived += ModelInstance.Instance.OnRemotePacketReceived;
            return receivers.Count - 1;
        }

        public void SetNumberOfDevices(int receiver, int max)
        {
            receivers[receiver].SetNumberOfDevices(max);
        }

        // A key press: FakeAnswerReceived on a T02, the packet FF FF n ~n d ~d on a T01.
        public void Press(int receiver, int remote, int answer)
        {
            // The as-cast tells a T02, whose engine is a MockedProtocolEngineT02, from a T01,
            // whose entry is its MockedSerialPort.
            MockedProtocolEngineT02 engine = engines[receiver] as MockedProtocolEngineT02;
            if (engine != null)
            {
                engine.FakeAnswerReceived(remote, 0, (byte)answer);
                return;
            }
            // 255 - x is the byte complement. For example, remote 14 gives 241 and answer 5 gives
            // 250.
            byte[] packet = { 0xFF, 0xFF, (byte)remote, (byte)(255 - remote), (byte)answer, (byte)(255 - answer) };
            ((MockedSerialPort)engines[receiver]).FakeDataReceived(packet, packet.Length);
        }

        public string State(int receiver)
        {
            ReceiverState s = receivers[receiver].GetLastState();
            // This yields text such as "TestSingleQuestion q3 multi=True n=4", so only a string
            // crosses the domain boundary. Tests compare it whole or by prefix.
            return string.Format("{0} q{1} multi={2} n={3}", s.TestMode, s.QuestionNumber, s.MultiAnswer, s.NumberOfPossibleAnswers);
        }
    }

    public class XmlRpcModeTests : IDisposable
    {
        private const string ReceiversInfo = "modules.subject_device.set_receiver_changed_action";
        /// <summary>
        /// Backslashes become forward slashes so the path also works where / is the separator.
        /// </summary>
        private static readonly string settingsFile = CommonParameters.CommonSettingsFilePath().Replace('\\', '/');
        private readonly List<string> createdDirs = new List<string>();
        private readonly List<AppDomain> domains = new List<AppDomain>();
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own server on a free
        /// port.
        /// </summary>
        private XmlRpcServerProcess server = new XmlRpcServerProcess(0);

        public void Dispose()
        {
            try
            {
                // The domains are unloaded first so no model keeps calling the server. The finally
                // block still stops the server and cleans up if an unload throws.
                domains.ForEach(AppDomain.Unload);
            }
            finally
            {
                server.Dispose();
                if (File.Exists(settingsFile))
                {
                    File.Delete(settingsFile);
                }
                // The list runs from outermost to deepest, and Directory.Delete removes only empty
                // directories. So it is reversed, and the settings file is deleted before the
                // directories.
                createdDirs.Reverse();
                createdDirs.ForEach(Directory.Delete);
            }
        }

        private void WriteSettings(int port)
        {
            // This walks up until an ancestor exists, inserting each missing one at the front. For
            // /a/b/c with only /a present, the list becomes /a/b then /a/b/c, so directories are
            // created parent first. A second call adds nothing.
            for (string dir = Path.GetDirectoryName(settingsFile); !Directory.Exists(dir); dir = Path.GetDirectoryName(dir))
            {
                createdDirs.Insert(0, dir);
            }
            createdDirs.ForEach(d => Directory.CreateDirectory(d));
            CommonParameters settings = new CommonParameters();
            settings.Server.Address = "http://127.0.0.1";
            settings.Server.Port = port;
            settings.Server.Path = "RPC2";
            CryptoSerializer<CommonParameters>.SerializeToXML(settings, settingsFile);
        }

        private XmlRpcModelHarness StartModel(bool connected)
        {
            if (connected)
            {
                WriteSettings(server.Port);
            }
            // The new domain reuses this domain's setup information, so it loads the same
            // assemblies from the same base directory. The count makes every name distinct.
            AppDomain domain = AppDomain.CreateDomain("XmlRpcMode" + domains.Count, null, AppDomain.CurrentDomain.SetupInformation);
            domains.Add(domain);
            Type type = typeof(XmlRpcModelHarness);
            XmlRpcModelHarness harness = (XmlRpcModelHarness)domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
            harness.Start();
            // With connected false, the condition holds at once and no wait happens.
            WaitFor("connected", () => !connected || harness.ConnectedClients() == 1);
            return harness;
        }

        /// <summary>
        /// The condition is polled every 100 ms. After 15 seconds the test fails with the server's
        /// latest output.
        /// </summary>
        private void WaitFor(string what, Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(15))
                {
                    Assert.Fail("timed out waiting for " + what + "; server output:\n" + server.Output);
                }
                Thread.Sleep(100);
            }
        }

        private static XmlRpcStruct Struct(params object[] pairs)
        {
            XmlRpcStruct result = new XmlRpcStruct();
            // The arguments alternate between key and value; an odd count throws at pairs[i + 1].
            for (int i = 0; i < pairs.Length; i += 2)
            {
                result[pairs[i]] = pairs[i + 1];
            }
            return result;
        }

        private static XmlRpcStruct Question(int id, int correct, int number)
        {
            // AnswerQuantity is always 4, which is the n=4 the state checks expect.
            return Struct("QuestionId", id, "AnswerQuantity", 4, "CorrectAnswerQuantity", correct, "QuestionNumber", number);
        }

        // A member of the packet in a send_login or send_answer call: (test ID, packets).
        private static object Member(object[] call, string name)
        {
            return ((XmlRpcStruct)((object[])call[1])[0])[name];
        }

        [Fact]
        public void XmlRpc_ConnectsAfterSessionEstablishAndReportsConfigurationChanges()
        {
            WriteSettings(server.Port);
            XmlRpcModelHarness harness = StartModel(false);
            int receiver = harness.AddT02();
            TestingServerStub stub = server.Stub;
            // StartModel(false) does not wait. Instead, three activity reports show the model has
            // connected and keeps polling.
            WaitFor("repeated activity reports", () => stub.CallsOf("client.subject_activity").Count >= 3);

            List<string> methods = stub.MethodNames();
            Assert.Equal(1, harness.ConnectedClients());
            Assert.Equal(1, harness.ConnectedEvents);
            Assert.Equal("session_establish", methods[0]);
            Assert.Equal(new object[] { 5, 7 }, stub.CallsOf("session_establish").Single());
            Assert.Contains("getConfiguration", methods);
            Assert.Contains(ReceiversInfo, methods);

            stub.Clear();
            harness.SetNumberOfDevices(receiver, 25);
            WaitFor("receivers info after SetNumberOfDevices", () => stub.CallsOf(ReceiversInfo).Count > 0);
            XmlRpcStruct info = (XmlRpcStruct)stub.CallsOf(ReceiversInfo)[0][0];
            Assert.Equal(25, info["NumberOfDevices"]);
            Assert.Equal(new object[] { (int)ReceiverType.T02 }, info["ConnectedReceivers"]);

            stub.Clear();
            harness.AddT01();
            WaitFor("receivers info after AddReceiver", () => stub.CallsOf(ReceiversInfo).Count > 0);
            // Adding a receiver reports the new configuration but must not open a second session.
            Assert.DoesNotContain("session_establish", stub.MethodNames());
        }

        [Fact]
        public void XmlRpc_ReceiversFollowTheCurrentTestAndKeyPressesReachTheServer()
        {
            XmlRpcModelHarness harness = StartModel(true);
            int t02 = harness.AddT02();
            int t01 = harness.AddT01();
            TestingServerStub stub = server.Stub;

            stub.Set("presence", true);
            stub.Set("current_test", 9);
            WaitFor("login period", () => harness.State(t02).StartsWith("LoginPeriod") && harness.State(t01).StartsWith("LoginPeriod"));
            stub.Clear();
            harness.Press(t02, 12, 1);
            // These checks follow Press without any wait, so the calls are expected to reach the
            // server before Press returns.
            Assert.Single(stub.CallsOf("modules.subject_device.register"));
            object[] login = stub.CallsOf("modules.subject_device.send_login").Single();
            Assert.Equal(9, login[0]);
            Assert.Equal(12, Member(login, "RemoteNumber"));

            stub.Set("question", Question(31, 2, 3));
            stub.Set("state", 2);
            stub.Set("presence", false);
            // Correct-answer count 2 gives multi=True here, count 1 gives multi=False for question
            // 4, and a test marked Multichoice gives multi=True again for question 5.
            WaitFor("question 3", () => harness.State(t02) == "TestSingleQuestion q3 multi=True n=4");
            Assert.Equal("TestSingleQuestion q3 multi=True n=4", harness.State(t01));
            stub.Clear();
            harness.Press(t01, 14, 0x05);
            object[] answer = stub.CallsOf("modules.subject_device.send_answer").Single();
            Assert.Equal(9, answer[0]);
            Assert.Equal(14, Member(answer, "RemoteNumber"));
            Assert.Equal(new object[] { 5 }, Member(answer, "Answers"));

            stub.Set("question", Question(32, 1, 4));
            WaitFor("single-answer question 4", () => harness.State(t02) == "TestSingleQuestion q4 multi=False n=4");
            stub.Set("test", Struct("Name", "multichoice", "EduId", 1, "Multichoice", true));
            stub.Set("question", Question(33, 1, 5));
            WaitFor("multichoice question 5", () => harness.State(t02) == "TestSingleQuestion q5 multi=True n=4");

            stub.Set("state", 3);
            WaitFor("no test", () => harness.State(t02).StartsWith("NoTest") && harness.State(t01).StartsWith("NoTest"));

            stub.Set("current_test", 0);
            stub.Clear();
            // Two polls of test.get_current make sure the model has seen test 0 before the key
            // presses, which must then send nothing.
            WaitFor("two polls without a test", () => stub.CallsOf("test.get_current").Count >= 2);
            harness.Press(t02, 12, 1);
            harness.Press(t01, 14, 0x05);
            Assert.DoesNotContain(stub.MethodNames(), m => m.StartsWith("modules.subject_device."));
        }

        [Fact]
        public void XmlRpc_CloseRequestRaisesTerminateRequest()
        {
            XmlRpcModelHarness harness = StartModel(true);
            Assert.Equal(0, harness.TerminateEvents);
            server.Stub.Set("close_request", true);
            WaitFor("terminate request", () => harness.TerminateEvents > 0);
        }

        [Fact]
        public void XmlRpc_DisconnectsWhenTheServerDiesAndReconnectsWhenItIsBack()
        {
            XmlRpcModelHarness harness = StartModel(true);
            int port = server.Port;
            server.Dispose();
            WaitFor("disconnected", () => harness.ConnectedClients() == 0);
            Assert.Equal(1, harness.DisconnectedEvents);

            // The same port is reused because the settings file still names it.
            server = new XmlRpcServerProcess(port);
            WaitFor("reconnected", () => harness.ConnectedClients() == 1);
            Assert.Equal(2, harness.ConnectedEvents);
            // The new process starts with an empty call log, so its first entry shows the
            // reconnect opened a new session.
            Assert.Equal("session_establish", server.Stub.MethodNames()[0]);
        }

        [Fact]
        public void XmlRpc_NeverConnectsWithMissingOrInvalidSettings()
        {
            // Dispose of an earlier test deleted the file, so the model starts with no settings at
            // all.
            Assert.False(File.Exists(settingsFile));
            XmlRpcModelHarness harness = StartModel(false);
            Thread.Sleep(4000);
            Assert.Equal(0, harness.ConnectedClients());
            // Port 0 gives settings the model cannot connect with. The fixed sleeps leave time in
            // which a connection would have happened.
            WriteSettings(0);
            Thread.Sleep(3500);
            Assert.Equal(0, harness.ConnectedClients());
            Assert.Equal(0, harness.ConnectedEvents);
            Assert.Empty(server.Stub.Calls());

            WriteSettings(server.Port);
            WaitFor("connected once the settings are valid", () => harness.ConnectedClients() == 1);
        }
    }
}
