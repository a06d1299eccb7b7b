/*
 * Describes one detected device by vendor and product IDs, serial number, product string and port
 * name, all starting as zero or empty.
 */
namespace RemoteService.Model
{
    public class DeviceInfo
    {
        public ushort Vid { get; set; }
        public ushort Pid { get; set; }
        public string SerialNumber { get; set; }
        public string ProductString { get; set; }
        public string PortName { get; set; }

        public DeviceInfo()
        {
            Vid = 0;
            Pid = 0;
            SerialNumber = "";
            ProductString = "";
            PortName = "";
        }

        public override string ToString()
        {
            return string.Format("Port: {0}, serialNumber {1}, productString {2}, vid {3:X4}, pid {4:X4}", PortName, SerialNumber, ProductString, Vid, Pid);
        }

        public string GetDeviceHash()
        {
            // Joins the IDs as four hex digits with the serial and port; e.g. Vid 0x1234, Pid
            // 0xABCD, serial "S1" and port "COM3" give "1234:ABCD:S1:COM3".
            return string.Format("{0:X4}:{1:X4}:{2}:{3}", Vid, Pid, SerialNumber, PortName);
        }
    }
}
