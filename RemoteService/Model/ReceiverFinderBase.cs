/*
 * Polls the registry for USB serial converters of one receiver type and raises ReceiverFound or
 * ReceiverLost when a port name appears or disappears between polls. GetEnumeratedUSBDevices reads
 * the device instances that a driver service lists. GetPresentConverters keeps those a subclass
 * accepts through IsValidConverter and fills in their port through CheckAndSavePortName.
 * CheckConverters then compares the result with the previous poll. Subclasses supply the driver
 * service name and those two overrides, since the base versions throw. The previous list is the
 * only state kept between polls.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;

namespace RemoteService.Model
{
    public class ReceiverFinderBase
    {
        Timer timer;
        /// <summary>
        /// Converters seen on the previous poll. It starts empty, so every converter present at the
        /// first poll is reported as found.
        /// </summary>
        List<DeviceInfo> lastConverterList = new List<DeviceInfo>();
        ReceiverType type;
        /// <summary>
        /// Name of the driver service key under SYSTEM\CurrentControlSet\Services, such as
        /// "FTDIBUS" for FinderT01 and FinderT03.
        /// </summary>
        string vendorName;
        
        public ReceiverFinderBase(ReceiverType type, string vendorName)
        {
            // AutoReset is false, so each tick runs one check and restarts the timer afterwards,
            // even when the check throws; a slow check never overlaps the next one.
            timer = new Timer(1000);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Enabled = true;
            timer.AutoReset = false;
            this.type = type;
            this.vendorName = vendorName;
        }

        /// <summary>
        /// Converters are matched by PortName only. For example, if the last poll had COM3 and COM4
        /// and this one has COM4 and COM5, COM5 is reported found and COM3 lost. A different device
        /// taking over the same port triggers neither event. Events are raised on the calling
        /// thread, which is the timer's thread when polling.
        /// </summary>
        public void CheckConverters()
        {
            List<DeviceInfo> presentConverters = GetPresentConverters();

            //looks for new converters
            foreach (DeviceInfo converter in presentConverters)
            {
                if (lastConverterList.Where(x => x.PortName == converter.PortName).Count() == 0)
                {
                    OnReceiverFound(converter, type);
                }
                    
            }
            //Look for removed converters
            foreach (DeviceInfo converter in lastConverterList)
            {
                if (presentConverters.Where(x => x.PortName == converter.PortName).Count() == 0)
                {
                    OnReceiverLost(converter, type);
                }

            }

            //saves last values
            lastConverterList = presentConverters;
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                CheckConverters();
            }
            finally
            {
                // Restarting in finally keeps polling alive after a failed check. The next check
                // runs about a second after this one ends.
                timer.Start();
            }
        }

        public event ReceiverChangedEventHandler ReceiverFound;
        public event ReceiverChangedEventHandler ReceiverLost;
        public void OnReceiverFound(DeviceInfo receiver, ReceiverType type)
        {
            if (ReceiverFound != null)
                ReceiverFound(receiver, type);
        }
        public void OnReceiverLost(DeviceInfo receiver, ReceiverType type) 
        {
            if (ReceiverLost != null)
                ReceiverLost(receiver, type);
        }

        /// <summary>
        /// Reads the Enum subkey of the named driver service, where Count gives the number of
        /// entries and each value named "0", "1", ... holds a device instance path. Only paths
        /// starting with "USB" are kept. A bad entry is logged and skipped, and a failure outside
        /// the loop returns whatever was collected so far, possibly an empty list.
        /// </summary>
        public static List<DeviceInfo> GetEnumeratedUSBDevices(string vendorName)
        {
            List<DeviceInfo> result = new List<DeviceInfo>();
            try
            {
                //Getting serial port names
                using (RegistryKey serial = Registry.LocalMachine.OpenSubKey(String.Format("SYSTEM\\CurrentControlSet\\Services\\{0}\\Enum", vendorName)))
                {
                    if (serial != null)
                    {
                        // A missing Count value reads as 0, so no devices are returned.
                        int count = (int)serial.GetValue("Count", 0);

                        for (int i = 0; i < count; i++)
                        {
                            try
                            {
                                string registryEntry = (string)serial.GetValue(String.Format("{0}", i));
                                string[] split = registryEntry.Split('\\');
                                if (split[0] != "USB")
                                    continue;
                                //USB VID_04D8&PID_879C\02616697

                                string VidPid = split[1];
                                string deviceSerialNumber = split[2];
                                DeviceInfo deviceInfo = new DeviceInfo();
                                // The serial is upper-cased so that the subclasses' checks for
                                // "TCR", "TCRR" and "T02S" match regardless of the case stored in
                                // the registry.
                                deviceInfo.SerialNumber = deviceSerialNumber.ToUpperInvariant();
                                // Both parts are fixed-position hex fields. In
                                // "VID_04D8&PID_879C", Substring(4, 4) is "04D8", right after
                                // "VID_", and Substring(13, 4) is "879C", right after "&PID_". A
                                // shorter segment or non-hex digits throw and skip the entry.
                                deviceInfo.Vid = Convert.ToUInt16(VidPid.Substring(4, 4), 16);
                                deviceInfo.Pid = Convert.ToUInt16(VidPid.Substring(13, 4), 16);
                                result.Add(deviceInfo);
                            }
                            catch (Exception ex)
                            {
                                log.ErrorFormat("Cannot parse registry value {0}, {1}", i, ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("cannot get present converter list", ex);
            }
            return result;
        }

        public virtual void CheckAndSavePortName(DeviceInfo device)
        {
            throw new NotImplementedException();
        }

        public virtual bool IsValidConverter(DeviceInfo device) 
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// IsValidConverter runs outside the try, so an exception there ends the whole poll. A
        /// device whose port lookup throws is logged and left out, so every returned device has had
        /// its port name read.
        /// </summary>
        public List<DeviceInfo> GetPresentConverters()
        {
            List<DeviceInfo> Converters = GetEnumeratedUSBDevices(vendorName);
            List<DeviceInfo> result = new List<DeviceInfo>();


            for (int i = 0; i < Converters.Count; i++)
            {
                DeviceInfo converter = Converters[i];
                if (IsValidConverter(converter))
                {
                    try
                    {
                        CheckAndSavePortName(converter);
                        result.Add(converter);
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("Cannot parse registry value {0}, {1}", i, ex);
                    }
                }
            }
            return result;
        }
        private static readonly ILog log = LogManager.GetLogger(typeof(ReceiverFinderBase));
    }
}
