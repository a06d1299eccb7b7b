/*
 * Drives the running program in socket-server mode through real TCP clients on loopback. Each test
 * opens a LineClient on the fixture's port, sends one JSON object per line keyed by
 * SocketPacketType, and reads back a reply of the expected type or checks the window. Receivers
 * are added to the shared ModelInstance singleton and removed in finally blocks, so later tests
 * never see them. Form state is read through program.Ui, and values that change only after the
 * server reacts are polled with ProgramFixture.WaitFor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonLib.SyretiaSerialProtocol;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.Model.Mockery;
using RemoteService.Model.Packets;
using RemoteService.Model.T02;
using RemoteService.Model.T03;
using Xunit;

/// <summary>
/// The socket-server jobs, with real TCP clients on loopback.
/// </summary>
[Collection("Program")]
public class SocketServerTests
{
    private ProgramFixture program;

    public SocketServerTests(ProgramFixture program)
    {
        this.program = program;
    }

    [Fact]
    public void WindowCountsConnectedClients()
    {
        Assert.Equal("Mode: socket server", program.TextStartingWith(program.Form, "Mode:"));
        // The count must read 0 before the client opens, 1 while it is open, and 0 again once
        // disposing the client closes the connection.
        ProgramFixture.WaitFor(() => program.TextStartingWith(program.Form, "Connected clients:") == "Connected clients: 0");
        using (LineClient client = new LineClient(program.Port))
        {
            ProgramFixture.WaitFor(() => program.TextStartingWith(program.Form, "Connected clients:") == "Connected clients: 1");
        }
        ProgramFixture.WaitFor(() => program.TextStartingWith(program.Form, "Connected clients:") == "Connected clients: 0");
    }

    [Fact]
    public void PingIsAnswered()
    {
        using (LineClient client = new LineClient(program.Port))
        {
            // A packet of type 8 with no other members must be answered with a packet of type
            // PingResponse.
            client.SendLine("{\"SocketPacketType\":8}");
            client.Receive(SocketPacketType.PingResponse);
        }
    }

    [Fact]
    public void ReceiversInfoDescribesTheReceivers()
    {
        MockedProtocolEngineT02 engine = new MockedProtocolEngineT02();
        ReceiverT02 receiver = new ReceiverT02(new ReceiverConfigItem("info"), engine);
        // The receiver uses a mocked engine, so no serial port is opened, and the finally block
        // removes it even when an assertion fails.
        ModelInstance.Instance.ReceiverManagerInstance.AddReceiver(receiver);
        try
        {
            using (LineClient client = new LineClient(program.Port))
            {
                client.SendLine("{\"SocketPacketType\":7}");
                Dictionary<string, object> info = client.Receive(SocketPacketType.ReceiversInfoPacket);
                // The reply holds the default device count, one T02 entry in ConnectedReceivers as
                // its integer code, and a Functionality table whose single-123 maximum is 100.
                Assert.Equal(ReceiverConfigItem.DefaultMaxID, info["NumberOfDevices"]);
                Assert.Equal(new object[] { (int)ReceiverType.T02 }, (object[])info["ConnectedReceivers"]);
                Assert.Equal(100, ((Dictionary<string, object>)info["Functionality"])[ReceiversInfoPacket.FeatureSingle123AnswerMaxValueKey]);
            }
        }
        finally
        {
            ModelInstance.Instance.ReceiverManagerInstance.RemoveReceiver(receiver);
        }
    }

    [Fact]
    public void RemoteServiceInfoCarriesTheBuildVersion()
    {
        using (LineClient client = new LineClient(program.Port))
        {
            client.SendLine("{\"SocketPacketType\":6}");
            Dictionary<string, object> info = client.Receive(SocketPacketType.RemoteServiceInfoPacket);
            Assert.Equal(typeof(ModelInstance).Assembly.GetName().Version.ToString(), info["Version"]);
            Assert.Matches("^[0-9a-f]{7,}$", (string)info["Revision"]);
            Assert.Equal(SvnVersion.SvnVersion.BuildDate, info["BuildDate"]);
            Assert.Equal(SvnVersion.SvnVersion.IsCommited, info["IsCommited"]);
        }
    }

    [Fact]
    public void NewStateReachesEveryReceiverAndFailuresAreReported()
    {
        MockedProtocolEngineT02 engine = new MockedProtocolEngineT02();
        ReceiverT02 working = new ReceiverT02(new ReceiverConfigItem("working"), engine);
        MockedSerialPort brokenPort = new MockedSerialPort();
        ReceiverT03 broken = new ReceiverT03(new ReceiverConfigItem("broken"), brokenPort);
        // Every write to the T03's mocked port throws, so setting a state fails on that receiver
        // but not on the T02.
        brokenPort.DataSentIndication += delegate { throw new InvalidOperationException("port gone"); };
        ModelInstance.Instance.ReceiverManagerInstance.AddReceiver(working);
        ModelInstance.Instance.ReceiverManagerInstance.AddReceiver(broken);
        try
        {
            using (LineClient client = new LineClient(program.Port))
            {
                client.SendLine("{\"SocketPacketType\":1,\"TestMode\":2,\"QuestionNumber\":3,\"MultiAnswer\":true,\"TestID\":9}");
                // One failing receiver yields CannotSetReceiverState, yet the working receiver
                // still gets mode and question 3 and the manager still records test 9. The
                // assertions pair TestMode 2 with TestSingleQuestion.
                Dictionary<string, object> error = client.Receive(SocketPacketType.ErrorIndicationPacket);
                Assert.Equal((int)ErrorIndicationType.CannotSetReceiverState, error["ErrorType"]);
                Assert.Equal(ReceiverTestMode.TestSingleQuestion, working.GetLastState().TestMode);
                Assert.Equal(3, working.GetLastState().QuestionNumber);
                Assert.Equal(9, ModelInstance.Instance.ReceiverManagerInstance.GetLastState().TestID);
            }
        }
        finally
        {
            ModelInstance.Instance.ReceiverManagerInstance.RemoveReceiver(working);
            ModelInstance.Instance.ReceiverManagerInstance.RemoveReceiver(broken);
        }
    }

    [Fact]
    public void ShowAndHideWindow()
    {
        using (LineClient client = new LineClient(program.Port))
        {
            // Type 3 must hide the form and type 2 show it again. Hiding first means the second
            // wait proves the window came back.
            client.SendLine("{\"SocketPacketType\":3}");
            ProgramFixture.WaitFor(() => !program.Ui(() => program.Form.Visible));
            client.SendLine("{\"SocketPacketType\":2}");
            ProgramFixture.WaitFor(() => program.Ui(() => program.Form.Visible));
        }
    }

    [Fact]
    public void ChangeLanguageSetsTheUiCultureOrReportsAnUnknownOne()
    {
        using (LineClient client = new LineClient(program.Port))
        {
            client.SendLine("{\"SocketPacketType\":5,\"CultureCode\":\"de-DE\"}");
            // CurrentUICulture belongs to a thread, so it is read on the UI thread through
            // program.Ui, not on the test thread.
            ProgramFixture.WaitFor(() => program.Ui(() => Thread.CurrentThread.CurrentUICulture.Name) == "de-DE");
            client.SendLine("{\"SocketPacketType\":5,\"CultureCode\":\"xx-unknown\"}");
            Dictionary<string, object> error = client.Receive(SocketPacketType.ErrorIndicationPacket);
            // An unknown culture code yields UnsupportedLanguageInfoReceived and keeps the de-DE
            // culture set before it.
            Assert.Equal((int)ErrorIndicationType.UnsupportedLanguageInfoReceived, error["ErrorType"]);
            Assert.Equal("de-DE", program.Ui(() => Thread.CurrentThread.CurrentUICulture.Name));
        }
    }

    [Fact]
    public void WrongPacketsAreReportedAndTheServiceGoesOn()
    {
        using (LineClient client = new LineClient(program.Port))
        {
            // There are three malformed inputs: text that is not JSON, an object without
            // SocketPacketType, and a string where TestMode needs a number. Each must produce
            // WrongPacketReceived on the same connection, and a final ping shows the connection is
            // still served.
            foreach (string line in new string[] { "not json", "{\"TestMode\":1}", "{\"SocketPacketType\":1,\"TestMode\":\"nonsense\"}" })
            {
                client.SendLine(line);
                Dictionary<string, object> error = client.Receive(SocketPacketType.ErrorIndicationPacket);
                Assert.Equal((int)ErrorIndicationType.WrongPacketReceived, error["ErrorType"]);
            }
            client.SendLine("{\"SocketPacketType\":8}");
            client.Receive(SocketPacketType.PingResponse);
        }
    }

    [Fact]
    public void AddingAReceiverOnAPortThatCannotBeOpenedFails()
    {
        program.Ui(delegate
        {
            ProgramFixture.All(program.Form).OfType<System.Windows.Forms.ComboBox>().First().Text = "/dev/ttyNOSUCHPORT";
            ProgramFixture.All(program.Form).OfType<System.Windows.Forms.Button>().First(x => x.Text == "Add").PerformClick();
        });
        // The status line must report PortIsBusy for the unopenable port, and the tab control must
        // hold no tab, so the receiver was not added.
        Assert.Equal("Adding the receiver on /dev/ttyNOSUCHPORT failed: PortIsBusy", program.TextStartingWith(program.Form, "Adding"));
        Assert.Equal(0, program.Ui(() => ProgramFixture.All(program.Form).OfType<System.Windows.Forms.TabControl>().First().TabCount));
    }
}
