/*
 * The kinds of packet a remote can produce.
 */
namespace RemoteService.Model.Packets
{
    public enum RemotePacketType
    {
        Answer,
        PresenceInfo,
        Login
    }
}
