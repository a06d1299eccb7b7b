using System.Collections.Generic;

namespace RemoteService.Model.Config
{
    /// <summary>
    /// The service's settings file: the socket port and the settings of the receivers met so
    /// far.
    /// </summary>
    public class ReceiverConfig
    {
        /// <summary>
        /// Socket port of a new settings file; chosen here.
        /// </summary>
        public const ushort DefaultPortNumber = 4545;

        public ReceiverConfig()
        {
            PortNumber = DefaultPortNumber;
            ConfiguredReceivers = new List<ReceiverConfigItem>();
        }

        public ushort PortNumber { get; set; }

        public List<ReceiverConfigItem> ConfiguredReceivers { get; set; }
    }
}
