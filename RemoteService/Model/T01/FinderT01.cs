/*
 * Finds T01 receivers among the converters listed by the FTDIBUS driver service and reads each
 * one's COM port name from its registry entry.
 */
using System;
using System.Text;
using Microsoft.Win32;
using log4net;

namespace RemoteService.Model.T01
{
    public class FinderT01 : ReceiverFinderBase, IReceiverFinder
    {
        public FinderT01()
            : base(ReceiverType.T01, "FTDIBUS")
        {
        }

        /// <summary>
        /// First tries the instance key built from VID, PID, serial and a trailing "A". For
        /// example, Vid 0x1234, Pid 0x00AB and serial "TCR12" give
        /// "VID_1234+PID_00AB+TCR12A\0000\Device Parameters". If that key is missing, it tries the
        /// same path without the serial, "VID_1234+PID_00AB+". When both are absent it throws, and
        /// GetPresentConverters drops the device.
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
                    // A key without a PortName value yields null here.
                    device.PortName = (string)key.GetValue("PortName"); 
                }
            }
        }

        public override bool IsValidConverter(DeviceInfo device)
        {
            // A serial containing "TCRR" is left to FinderT03, so a device is claimed by at most
            // one of the two FTDI finders.
            return (device.SerialNumber.Contains("TCR") && !device.SerialNumber.Contains("TCRR"));
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(FinderT01));
    }
}
