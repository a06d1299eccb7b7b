/*
 * Builds receiver panels on the running window for receivers over MockedSerialPort, feeds bytes
 * into the port and reads back what the panel shows. Each panel comes from
 * CreateNewReceiverControl and is joined to its receiver by a ReceiverPresenter that also knows
 * the window's MainPresenter, all on the UI thread. Each panel is removed in finally so later
 * tests see the window without it. Some tests connect a LineClient to see what socket clients
 * receive, or add receivers through the model's ReceiverManager to check the window's device count
 * and settings errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonLib.SyretiaSerialProtocol;
using CommonLib.SyretiaSerialProtocol.APPackets;
using CommonLib.SyretiaSerialProtocol.NetPackets;
using RemoteService;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.Model.Mockery;
using RemoteService.Model.Packets;
using RemoteService.Model.T01;
using RemoteService.Model.T03;
using RemoteService.Presenter;
using RemoteService.View;
using Xunit;

/// <summary>
/// A receiver over a mocked port on a real receiver panel, joined by ReceiverPresenter and the
/// window's MainPresenter.
/// </summary>
[Collection("Program")]
public class ReceiverPanelTests
{
    private ProgramFixture program;

    public ReceiverPanelTests(ProgramFixture program)
    {
        this.program = program;
    }

    private ReceiverControl showPanel(IReceiver receiver)
    {
        ReceiverControl view = program.Ui(() => (ReceiverControl)program.Form.CreateNewReceiverControl(receiver, 1));
        program.Ui(() => new ReceiverPresenter(view, receiver, program.Presenter));
        return view;
    }

    private void removePanel(ReceiverControl view)
    {
        program.Ui(() => program.Form.DeleteReceiverControl(view));
    }

    /// <summary>
    /// The text beside the caption on the panel.
    /// </summary>
    private string valueOf(ReceiverControl view, string caption)
    {
        return program.Ui(delegate
        {
            List<Control> controls = ProgramFixture.All(view).ToList();
            // Relies on each value control following its caption label directly in depth-first
            // order.
            return controls[controls.FindIndex(x => x.Text == caption) + 1].Text;
        });
    }

    private void click(ReceiverControl view, string text)
    {
        program.Ui(() => ProgramFixture.All(view).OfType<Button>().First(x => x.Text == text).PerformClick());
    }

    public static byte[] Frame(APPacketType command, IPacketPayload payload)
    {
        // The protocol object only encodes a frame here, so both of its handlers are null.
        return new APProtocol(null, null).CreateRSPacket(new APPacket(command, payload));
    }

    public static byte[] T01Bytes(int remote, int data)
    {
        // Two 0xFF bytes come first, then the remote number and the data, each followed by 255
        // minus itself; remote 5 with data 3 gives FF FF 05 FA 03 FC.
        return new byte[] { 0xFF, 0xFF, (byte)remote, (byte)(255 - remote), (byte)data, (byte)(255 - data) };
    }

    [Fact]
    public void PanelShowsTheReceiverAndRefreshesOnStateChanged()
    {
        MockedSerialPort port = new MockedSerialPort();
        ReceiverT03 receiver = new ReceiverT03(new ReceiverConfigItem("panel"), port);
        ReceiverControl view = showPanel(receiver);
        try
        {
            Assert.Equal("T03", valueOf(view, "Type:"));
            Assert.Equal("MockedPort", valueOf(view, "Port:"));
            click(view, "Start test");
            byte[] version = Frame(APPacketType.SoftwareVersion, new SoftwareVersion(1234, 2));
            byte[] address = Frame(APPacketType.NetworkAddress, new Address(0x00120005));
            port.FakeDataReceived(version, version.Length);
            port.FakeDataReceived(address, address.Length);
            // The serial number is the address in decimal, 0x00120005 = 18 * 65536 + 5 = 1179653;
            // the version shows its second argument first, as 2.1234.
            ProgramFixture.WaitFor(() => valueOf(view, "Software version:") == "2.1234" && valueOf(view, "Serial number:") == "1179653");
            Assert.True(program.Ui(() => view.TestEnabled));
        }
        finally
        {
            removePanel(view);
        }
    }

    [Fact]
    public void TestModeShowsKeysOnThePanelOnlyAndStopBringsBackTheState()
    {
        MockedSerialPort port = new MockedSerialPort();
        ReceiverT01 receiver = new ReceiverT01(new ReceiverConfigItem("testmode"), port);
        ReceiverControl view = showPanel(receiver);
        try
        {
            using (LineClient client = new LineClient(program.Port))
            {
                // Waits until the server counts this connection, or the answer below could be
                // broadcast before this client is registered.
                ProgramFixture.WaitFor(() => ModelInstance.Instance.ConnectedClients > 0);
                port.FakeDataReceived(T01Bytes(5, 3), 6);
                Dictionary<string, object> answer = client.Receive(SocketPacketType.AnswerPacket);
                Assert.Equal(5, answer["RemoteNumber"]);
                // No prefix is configured, so the remote number stays 5.
                Assert.Equal(new object[] { 3 }, (object[])answer["Answers"]);

                ReceiverState before = receiver.GetLastState();
                click(view, "Start test");
                Assert.Equal(ReceiverTestMode.Answers, receiver.GetLastState().TestMode);
                port.FakeDataReceived(T01Bytes(5, 3), 6);
                port.FakeDataReceived(T01Bytes(0, (int)TeacherKeyCode.HelpWindow), 6);
                // In test mode both keys, the teacher key from remote 0 included, appear only in
                // the panel's list, and no AnswerPacket reaches the client within half a second.
                ProgramFixture.WaitFor(() => program.Ui(() => ProgramFixture.All(view).OfType<ListBox>().First().Items.Cast<string>().ToList())
                    .SequenceEqual(new string[] { "Remote 0: 5", "Remote 5: 3" }));
                Assert.DoesNotContain(SocketPacketType.AnswerPacket, client.ReceiveAll(500));

                click(view, "Stop test");
                // Stopping brings back the very state object held before the test, not a copy.
                Assert.Same(before, receiver.GetLastState());
            }
        }
        finally
        {
            removePanel(view);
        }
    }

    [Fact]
    public void PanelSettingsGoIntoTheConfigAndItsFile()
    {
        ReceiverT01 receiver = new ReceiverT01(new ReceiverConfigItem("settings"), new MockedSerialPort());
        int changes = 0;
        receiver.Config.ConfigChanged += delegate { changes++; };
        ReceiverControl view = showPanel(receiver);
        try
        {
            program.Ui(delegate
            {
                view.MaxID = 25;
                view.UsePrefix = true;
                view.Prefix = 2;
            });
            // Each of the three setters raises ConfigChanged once, and the file at
            // ReceiverConfigPath already holds the new values when they return.
            Assert.Equal(3, changes);
            ReceiverConfigItem saved = Program.LoadReceiverConfig(Program.ReceiverConfigPath).ConfiguredReceivers.Single(x => x.ReceiverHash == "settings");
            Assert.Equal(25, saved.MaxID);
            Assert.True(saved.UsePrefix);
            Assert.Equal(2, saved.Prefix);
        }
        finally
        {
            removePanel(view);
        }
    }

    [Fact]
    public void WindowAndClientsFollowTheHandledDevicesAndSettingsErrors()
    {
        ReceiverManager manager = ModelInstance.Instance.ReceiverManagerInstance;
        ReceiverT01 first = new ReceiverT01(new ReceiverConfigItem("first") { UsePrefix = true, Prefix = 1 }, new MockedSerialPort());
        ReceiverT01 second = new ReceiverT01(new ReceiverConfigItem("second") { UsePrefix = true, Prefix = 2 }, new MockedSerialPort());
        using (LineClient client = new LineClient(program.Port))
        {
            ProgramFixture.WaitFor(() => ModelInstance.Instance.ConnectedClients > 0);
            // Added to the model's shared manager, so both the window and the client react; both
            // receivers are removed in finally.
            manager.AddReceiver(first);
            manager.AddReceiver(second);
            try
            {
                client.Receive(SocketPacketType.MaxRemoteChanged);
                // 2040 is the highest prefix, 2, times 1000 plus 40; once the second receiver
                // drops its prefix, the settings show MissingPrefix and the count becomes 40.
                ProgramFixture.WaitFor(() => program.TextStartingWith(program.Form, "Handled devices:") == "Handled devices: 2040");
                Assert.Equal("Settings errors: None", program.TextStartingWith(program.Form, "Settings errors:"));

                second.SetPrefix(false, 2);
                // Each change to the device count reaches clients as MaxRemoteChanged.
                client.Receive(SocketPacketType.MaxRemoteChanged);
                ProgramFixture.WaitFor(() => program.TextStartingWith(program.Form, "Handled devices:") == "Handled devices: 40");
                Assert.Equal("Settings errors: MissingPrefix", program.TextStartingWith(program.Form, "Settings errors:"));
            }
            finally
            {
                manager.RemoveReceiver(first);
                manager.RemoveReceiver(second);
            }
        }
    }
}
