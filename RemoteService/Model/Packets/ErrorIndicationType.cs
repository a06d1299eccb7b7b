/*
 * Kinds of error indication about packets and receiver state.
 */
namespace RemoteService.Model.Packets
{
    public enum ErrorIndicationType
    {
        WrongPacketReceived,
        CannotSetReceiverState,
        UnsupportedLanguageInfoReceived
    }
}
