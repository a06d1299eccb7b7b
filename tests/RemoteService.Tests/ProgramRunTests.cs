/*
 * Runs RemoteService.exe under mono as a separate process. It starts from a temporary folder that
 * holds copies of the test output's assemblies and config files, plus a ReceiverConfig.xml naming
 * a free port. The test connects two socket clients and asks through one of them for the program
 * to terminate. Both clients must be told before the process exits, and the folder is removed
 * whatever happens.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using CommonLib;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;
using Xunit;

/// <summary>
/// The program started as a user starts it, from a folder of its own with its config file.
/// </summary>
public class ProgramRunTests
{
    [Fact]
    public void ReadsItsPortFromTheConfigAndTerminatesOnRequest()
    {
        string folder = Path.Combine(Path.GetTempPath(), "remoteservice-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
        {
            if (file.EndsWith(".dll") || file.EndsWith(".exe") || file.EndsWith(".config"))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
        }
        ushort port = ProgramFixture.FreePort();
        CryptoSerializer<ReceiverConfig>.SerializeToXML(new ReceiverConfig() { PortNumber = port }, Path.Combine(folder, "ReceiverConfig.xml"));
        Process process = Process.Start(new ProcessStartInfo("mono", "RemoteService.exe") { WorkingDirectory = folder, UseShellExecute = false });
        try
        {
            using (LineClient first = connect(port))
            using (LineClient second = new LineClient(port))
            {
                // The raw line carries packet type 4; both clients, not only the sender, must then
                // get a Terminating packet, and the process must exit within 10 seconds.
                first.SendLine("{\"SocketPacketType\":4}");
                first.Receive(SocketPacketType.Terminating);
                second.Receive(SocketPacketType.Terminating);
                Assert.True(process.WaitForExit(10000));
            }
        }
        finally
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            Directory.Delete(folder, true);
        }
    }

    private static LineClient connect(ushort port)
    {
        // Retries every 200 ms for up to 20 seconds, since the process needs time to start and
        // open its listening port.
        DateTime deadline = DateTime.Now.AddSeconds(20);
        while (true)
        {
            try
            {
                return new LineClient(port);
            }
            catch (SocketException)
            {
                Assert.True(DateTime.Now < deadline, "the program does not listen on the configured port");
                Thread.Sleep(200);
            }
        }
    }
}
