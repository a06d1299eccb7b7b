using System.Globalization;

namespace RemoteService.Model.Packets
{
    /// <summary>
    /// Sent if Language was changed on client side and the server should respose
    /// with same packet as ACK.
    /// </summary>
    public class ChangeLanguagePacket : ISocketPacket
    {
        public SocketPacketType SocketPacketType
        {
            get { return SocketPacketType.ChangeLanguagePacket; }
        }

        /// <summary>
        /// Gets or sets culture code
        /// </summary>
        public string CultureCode { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeLanguagePacket()
        {
            CultureCode = "en";
        }

        /// <summary>
        /// Gets culture info or throw an exception if the CultureCode is not supported
        /// </summary>
        /// <returns>CultureInfo class</returns>
        public CultureInfo GetCultureInfo()
        {
            // Throws CultureNotFoundException for an unknown code. IsCultureSupported can be used
            // to check first.
            return CultureInfo.GetCultureInfo(CultureCode);
        }

        /// <summary>
        /// Gets the culture info
        /// </summary>
        /// <returns>True if culture code is supported, false otherwise.</returns>
        public bool IsCultureSupported()
        {
            // An unknown or null code throws, and the catch turns that into false.
            try
            {
                CultureInfo cInfo = CultureInfo.GetCultureInfo(CultureCode);
                if (cInfo != null)
                    return true;
            }
            catch 
            { }

            return false;
        }
    }
}
