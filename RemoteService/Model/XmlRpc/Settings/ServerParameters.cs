/*
 * An address, port and path held as public fields with no validation.
 */
namespace RemoteService.Model.XmlRpc.Settings
{
    public class ServerParameters
    {
        public ServerParameters() { }

        public string Address;
        public int Port;
        public string Path;
    }
}
