/*
 * Starts the program once for every test in the "Program" collection. The fixture puts an empty
 * command line and a receiver config with a free port into ModelInstance, then runs MainForm on
 * its own STA thread and returns once the form is shown. Tests reach the window through Ui, which
 * marshals each call onto that thread with Invoke, and poll for asynchronous results with WaitFor.
 * LineClient speaks newline-ended JSON to the program's socket server, and assembly-wide
 * parallelization is off, so tests never share the window at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Common;
using RemoteService;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;
using RemoteService.Presenter;
using RemoteService.View;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as Program.Main joins it, in socket-server mode: the model read from a config,
/// and the main window on its own UI thread.
/// </summary>
public class ProgramFixture : IDisposable
{
    public MainForm Form;
    public ushort Port;

    public ProgramFixture()
    {
        Port = FreePort();
        ModelInstance.CmdParamsInstance = new CommandLineParameters(new string[0]);
        ModelInstance.ReceiverConfigInstance = new ReceiverConfig() { PortNumber = Port };
        ManualResetEvent shown = new ManualResetEvent(false);
        Thread ui = new Thread(delegate()
        {
            Form = new MainForm();
            Form.Shown += delegate { shown.Set(); };
            Application.Run(Form);
        });
        // WinForms needs a single-threaded apartment, and IsBackground lets the test process exit
        // without closing the window.
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        // Shown is hooked before Application.Run, so the first showing is never missed; the
        // fixture fails if the window is not shown within 20 seconds.
        Assert.True(shown.WaitOne(20000));
    }

    public MainPresenter Presenter
    {
        // Reads MainForm's non-public instance field named presenter; if that field is renamed,
        // GetField returns null and this getter throws.
        get { return (MainPresenter)typeof(MainForm).GetField("presenter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Form); }
    }

    public T Ui<T>(Func<T> function)
    {
        return (T)Form.Invoke(function);
    }

    public void Ui(Action action)
    {
        Form.Invoke(action);
    }

    /// <summary>
    /// The text of the first control below root whose text starts with prefix.
    /// </summary>
    public string TextStartingWith(Control root, string prefix)
    {
        return Ui(delegate
        {
            // All walks depth first, each control before its children, so the first match in that
            // order wins; null means nothing matched.
            Control found = All(root).FirstOrDefault(x => x.Text.StartsWith(prefix));
            return found == null ? null : found.Text;
        });
    }

    public static IEnumerable<Control> All(Control root)
    {
        foreach (Control control in root.Controls)
        {
            yield return control;
            foreach (Control child in All(control))
            {
                yield return child;
            }
        }
    }

    public static void WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms and fails with "timed out" once 15 seconds pass without the condition
        // holding.
        DateTime deadline = DateTime.Now.AddSeconds(15);
        while (!condition())
        {
            Assert.True(DateTime.Now < deadline, "timed out");
            Thread.Sleep(50);
        }
    }

    public static ushort FreePort()
    {
        // Port 0 lets the system pick a free loopback port; the listener is stopped so the program
        // can bind that number itself.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // Removes the config file that the program writes when tests change receiver settings.
        if (File.Exists(Program.ReceiverConfigPath))
        {
            File.Delete(Program.ReceiverConfigPath);
        }
    }
}

[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}

/// <summary>
/// A socket client: one JSON object a line, ending in "\r\n".
/// </summary>
public class LineClient : IDisposable
{
    private TcpClient tcp;
    private StreamReader reader;
    private JavaScriptSerializer serializer = new JavaScriptSerializer();

    public LineClient(int port)
    {
        tcp = new TcpClient("127.0.0.1", port);
        // Without a timeout, ReadLine would block forever when an expected packet never comes;
        // after 5 seconds it throws IOException instead.
        tcp.ReceiveTimeout = 5000;
        reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
    }

    public void SendLine(string line)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
        tcp.GetStream().Write(bytes, 0, bytes.Length);
    }

    public void Send(object packet)
    {
        SendLine(serializer.Serialize(packet));
    }

    /// <summary>
    /// The next packet of the given type; packets of other types are passed over.
    /// </summary>
    public Dictionary<string, object> Receive(SocketPacketType type)
    {
        while (true)
        {
            // Packets of other types are read and dropped, so later Receive calls cannot see them.
            Dictionary<string, object> packet = (Dictionary<string, object>)serializer.DeserializeObject(reader.ReadLine());
            if ((int)packet["SocketPacketType"] == (int)type)
            {
                return packet;
            }
        }
    }

    /// <summary>
    /// The types of the packets that arrive within the given time.
    /// </summary>
    public List<SocketPacketType> ReceiveAll(int milliseconds)
    {
        List<SocketPacketType> types = new List<SocketPacketType>();
        tcp.ReceiveTimeout = milliseconds;
        // The read that times out throws IOException, which ends the loop with the types collected
        // so far; the shorter timeout stays on the connection afterwards.
        try
        {
            while (true)
            {
                Dictionary<string, object> packet = (Dictionary<string, object>)serializer.DeserializeObject(reader.ReadLine());
                types.Add((SocketPacketType)(int)packet["SocketPacketType"]);
            }
        }
        catch (IOException)
        {
        }
        return types;
    }

    public void Dispose()
    {
        tcp.Close();
    }
}
