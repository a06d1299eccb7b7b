/*
 * Reports the service's version to a socket client. The values are read from build information
 * once, when the packet is created, and stay as read.
 */
namespace RemoteService.Model.Packets
{
    /// <summary>
    /// The service's version: the assembly version and the values stamped on the build.
    /// </summary>
    public class RemoteServiceInfoPacket : ISocketPacket
    {
        public SocketPacketType SocketPacketType
        {
            get { return SocketPacketType.RemoteServiceInfoPacket; }
        }

        public string Version { get; set; }
        public string Revision { get; set; }
        public string BuildDate { get; set; }
        public bool IsCommited { get; set; }

        /// <summary>
        /// The values are captured here, so an instance keeps what it read at construction.
        /// </summary>
        public RemoteServiceInfoPacket()
        {
            Version = SvnVersion.SvnVersion.GetAssemblyVersion().ToString();
            Revision = SvnVersion.SvnVersion.Revision;
            BuildDate = SvnVersion.SvnVersion.BuildDate;
            IsCommited = SvnVersion.SvnVersion.IsCommited;
        }
    }
}
