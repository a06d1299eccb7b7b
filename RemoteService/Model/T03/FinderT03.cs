/*
 * Finds T03 receivers among FTDIBUS converters by the "TCRR" serial marker. It reads the COM port
 * the same way FinderT01 does, first trying a key that includes the serial and then one without
 * it.
 */
using System;
using System.Text;
using Microsoft.Win32;
using log4net;

namespace RemoteService.Model.T03
{
    public class FinderT03 : ReceiverFinderBase, IReceiverFinder
    {
        public FinderT03()
            : base(ReceiverType.T03, "FTDIBUS")
        {
        }

        /// <summary>
        /// The lookup matches FinderT01's: first "VID_xxxx+PID_xxxx+&lt;serial&gt;A\0000\Device
        /// Parameters", then the same path with the serial and "A" omitted. If neither key exists
        /// it throws, and GetPresentConverters logs and skips the device. A key present without a
        /// PortName value leaves PortName null.
        /// </summary>
        public override void CheckAndSavePortName(DeviceInfo device)
        {
            StringBuilder registryKey = new StringBuilder();
            string regStart = @"SYSTEM\CurrentControlSet\Enum\FTDIBUS\";
            string regSN = String.Format("VID_{0:X4}+PID_{1:X4}+{2}A", device.Vid, device.Pid, device.SerialNumber);
            string regSN2 = String.Format("VID_{0:X4}+PID_{1:X4}+", device.Vid, device.Pid);
            string regEnd = @"\0000\Device Parameters";
            registryKey.Append(regStart);
            registryKey.Append(regSN);
            registryKey.Append(regEnd);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey.ToString()))
            {
                if (key == null)
                {
                    log.Debug("finder registry key failed: " + registryKey);
                    StringBuilder registryKey2 = new StringBuilder();
                    registryKey2.Append(regStart);
                    registryKey2.Append(regSN2);
                    registryKey2.Append(regEnd);
                    using (RegistryKey key2 = Registry.LocalMachine.OpenSubKey(registryKey2.ToString()))
                    {
                        if (key2 == null)
                            throw new Exception("registry key not found: " + registryKey2);
                        device.PortName = (string)key2.GetValue("PortName");
                    }
                }
                else
                {
                    device.PortName = (string)key.GetValue("PortName"); 
                }
            }
        }

        public override bool IsValidConverter(DeviceInfo device)
        {
            // Any serial containing "TCRR" counts, so these devices also contain "TCR". They are
            // kept apart only because FinderT01 excludes "TCRR".
            return (device.SerialNumber.Contains("TCRR"));
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(FinderT03));

    }
}
