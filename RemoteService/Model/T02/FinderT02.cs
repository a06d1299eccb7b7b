/*
 * Finds T02 receivers among the converters listed by the silabser driver service and reads each
 * one's COM port name from its USB instance key.
 */
using System;
using System.Text;
using Microsoft.Win32;
using log4net;

namespace RemoteService.Model.T02
{
    public class FinderT02 : ReceiverFinderBase, IReceiverFinder
    {
        public FinderT02()
            : base(ReceiverType.T02, "silabser")
        {
        }

        public override void CheckAndSavePortName(DeviceInfo device)
        {
            // The key has the form "USB\VID_xxxx&PID_xxxx\<serial>\Device Parameters", with four
            // upper-case hex digits per id. When the key is absent, OpenSubKey yields null and the
            // GetValue call throws, which GetPresentConverters catches to leave the device out.
            StringBuilder serialKey = new StringBuilder(@"SYSTEM\CurrentControlSet\Enum\USB\");
            serialKey.Append(string.Format("VID_{0:X4}&PID_{1:X4}", device.Vid, device.Pid));
            serialKey.Append('\\');
            serialKey.Append(device.SerialNumber);
            serialKey.Append('\\');
            serialKey.Append("Device Parameters");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(serialKey.ToString()))
            {
                device.PortName = (string)key.GetValue("PortName");
            }
        }

        public override bool IsValidConverter(DeviceInfo device)
        {
            // A device is accepted by either VID 0x10C5 with a PID from 0xEA61 to 0xEA66
            // inclusive, or VID 0x10C4 with a serial that starts with "T02S".
            return ((device.Vid == 0x10C5 && device.Pid <= 0xEA66 && device.Pid >= 0xEA61) ||
                    (device.Vid == 0x10C4 && device.SerialNumber.IndexOf("T02S") == 0));
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(FinderT02));
    }
}
