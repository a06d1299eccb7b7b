/*
 * Base data shared by remote packets: the sending remote's number and serial number, plus a
 * timestamp that is always held in local time.
 */
using System;

namespace RemoteService.Model.Packets
{
    public class RemotePacket
    {
        private DateTime timeStamp;
        public int RemoteNumber { get; set; }
        public UInt32 RemoteSerialNumber { get; set; }
        public DateTime Timestamp
        {
            get { 
                return timeStamp;
            }
            // UTC values are converted with ToLocalTime; Local and Unspecified values are stored
            // unchanged, so the getter never returns a UTC-kind time.
            set {
                if (value.Kind == DateTimeKind.Utc)
                {
                    timeStamp = value.ToLocalTime();
                }
                else
                {
                    timeStamp = value;
                }
            }
        }

        public RemotePacket()
        {
            timeStamp = DateTime.Now;
        }
    }
}
