/*
 * Drives ReceiverFinder through registry entries made under HKEY_LOCAL_MACHINE. A driver's Enum
 * key lists device instances by index together with a Count, and each device's Device Parameters
 * key names its serial port. Tests record the finder's events as text, check receivers added and
 * removed by hand, and race manual additions against CheckPorts. Being in the Program collection,
 * they also see the running program react to the same entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.Model.Mockery;
using RemoteService.Model.T01;
using Xunit;

/// <summary>
/// Discovery through the registry entries the USB drivers write, and by hand.
/// </summary>
[Collection("Program")]
public class ReceiverFinderTests
{
    private const string services = @"SYSTEM\CurrentControlSet\Services\";
    private const string devices = @"SYSTEM\CurrentControlSet\Enum\";
    private static readonly string[] testKeys = { services + "silabser", services + "FTDIBUS", devices + @"USB\VID_10C4&PID_EA60", devices + "FTDIBUS" };

    private ProgramFixture program;

    public ReceiverFinderTests(ProgramFixture program)
    {
        this.program = program;
    }

    private static List<string> listen(ReceiverFinder finder)
    {
        List<string> events = new List<string>();
        // Events arrive from polling threads, so every add is locked and reads go through
        // snapshot.
        finder.ReceiverFound += (device, type) => { lock (events) events.Add("found " + type + " " + device.PortName); };
        finder.ReceiverLost += (device, type) => { lock (events) events.Add("lost " + type + " " + device.PortName); };
        return events;
    }

    /// <summary>
    /// A subscriber that throws the first time it sees the type; the finders must go on polling.
    /// </summary>
    private static ReceiverChangedEventHandler failingOnce(ReceiverType failing)
    {
        bool failed = false;
        return delegate(DeviceInfo device, ReceiverType type)
        {
            if (type == failing && !failed)
            {
                failed = true;
                throw new InvalidOperationException("a subscriber fails once");
            }
        };
    }

    private static void enumerate(string driver, params string[] entries)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(services + driver + @"\Enum"))
        {
            // Count bounds the numbered values; calling with no entries sets it to 0, which is how
            // the T02 entry is withdrawn below.
            key.SetValue("Count", entries.Length, RegistryValueKind.DWord);
            for (int i = 0; i < entries.Length; i++)
            {
                key.SetValue(i.ToString(), entries[i]);
            }
        }
    }

    private static void portName(string deviceKey, string port)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(devices + deviceKey + @"\Device Parameters"))
        {
            key.SetValue("PortName", port);
        }
    }

    private static List<string> snapshot(List<string> events)
    {
        lock (events)
        {
            return events.ToList();
        }
    }

    [Fact]
    public void UsbReceiversAreFoundOnceAndLostWhenTheirEntryGoes()
    {
        ReceiverFinder finder = new ReceiverFinder();
        // Attached ahead of listen, so the first T02 loss throws before the recording handler is
        // reached; the later wait for "lost T02" must still succeed.
        finder.ReceiverLost += failingOnce(ReceiverType.T02);
        List<string> events = listen(finder);
        try
        {
            enumerate("silabser", @"USB\VID_10C4&PID_EA60\T02S0001");
            portName(@"USB\VID_10C4&PID_EA60\T02S0001", "/dev/ttyTESTT02");
            // The TCR serial is expected back as T01, TCRR as T03 and the silabser one as T02;
            // FTDI port names sit under keys built from the serial plus A and instance 0000.
            enumerate("FTDIBUS", @"USB\VID_0403&PID_6001\TCR0001", @"USB\VID_0403&PID_6001\TCRR0002");
            portName(@"FTDIBUS\VID_0403+PID_6001+TCR0001A\0000", "/dev/ttyTESTT01");
            portName(@"FTDIBUS\VID_0403+PID_6001+TCRR0002A\0000", "/dev/ttyTESTT03");
            string[] found = { "found T01 /dev/ttyTESTT01", "found T02 /dev/ttyTESTT02", "found T03 /dev/ttyTESTT03" };
            ProgramFixture.WaitFor(() => snapshot(events).Count >= 3);
            // The extra 1.5 seconds let any duplicate reports arrive before the found events are
            // compared as a distinct, sorted set.
            Thread.Sleep(1500);
            // Mono's registry can hand a key that two threads open at the same moment to one of
            // them as deleted, so the T01 and T03 finders, which poll the same key, may report a
            // receiver lost and found again for one poll.
            Assert.Equal(found, snapshot(events).Where(x => x.StartsWith("found")).Distinct().OrderBy(x => x));

            // The window's status line must report the add as failed with PortIsBusy, and no
            // receiver tab may appear.
            ProgramFixture.WaitFor(() => (program.TextStartingWith(program.Form, "Adding") ?? "").EndsWith("failed: PortIsBusy"));
            Assert.Equal(0, program.Ui(() => ProgramFixture.All(program.Form).OfType<System.Windows.Forms.TabControl>().First().TabCount));

            enumerate("silabser");
            ProgramFixture.WaitFor(() => snapshot(events).Contains("lost T02 /dev/ttyTESTT02"));
        }
        finally
        {
            foreach (string key in testKeys)
            {
                // Passing false skips missing keys, so cleanup also works when the test failed
                // early.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
            // Parents go from the deepest up, each only if it exists and is empty, which keeps
            // keys the machine already had; TrimEnd is needed because two constants end in a
            // backslash.
            foreach (string key in new string[] { devices + "USB", devices, services, @"SYSTEM\CurrentControlSet", "SYSTEM" })
            {
                using (RegistryKey parent = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (parent == null || parent.SubKeyCount > 0 || parent.ValueCount > 0)
                    {
                        continue;
                    }
                }
                Registry.LocalMachine.DeleteSubKey(key.TrimEnd('\\'), false);
            }
        }
    }

    [Fact]
    public void HandAddedPortsAreFoundAndLost()
    {
        ReceiverFinder finder = new ReceiverFinder();
        finder.ReceiverLost += failingOnce(ReceiverType.T02);
        List<string> events = listen(finder);
        finder.ManualTrigger("/dev/ttyNOTLISTED", ReceiverType.T02);
        // A manual trigger reports the receiver at once, on the calling thread.
        Assert.Equal("found T02 /dev/ttyNOTLISTED", snapshot(events).Single());
        // Polling must then report the port lost, even though the first T02 loss throws in
        // failingOnce.
        ProgramFixture.WaitFor(() => snapshot(events).Contains("lost T02 /dev/ttyNOTLISTED"));

        finder.ManualRemoveTrigger(new ReceiverT01(new ReceiverConfigItem("manual"), new MockedSerialPort()));
        // Removing by hand reports the loss at once, with the receiver's port name MockedPort and
        // type T01.
        Assert.Equal("lost T01 MockedPort", snapshot(events).Last());
    }

    [Fact]
    public void HandAddedPortsCanBeAddedWhileTheyAreChecked()
    {
        ManualReceiverFinder finder = new ManualReceiverFinder();
        Exception error = null;
        bool adding = true;
        Thread checker = new Thread(delegate()
        {
            try
            {
                while (adding)
                {
                    finder.CheckPorts();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        checker.Start();
        // Adding stops as soon as the checker has failed, and any exception thrown by CheckPorts
        // while ports are being added fails the test.
        for (int i = 0; i < 20000 && error == null; i++)
        {
            finder.ManualTrigger("/dev/ttyRACE" + i, ReceiverType.T01);
        }
        adding = false;
        checker.Join();
        Assert.Null(error);
    }
}
