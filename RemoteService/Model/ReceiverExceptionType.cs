/*
 * Names the kinds of receiver failure: an unknown one, or a busy port.
 */
namespace RemoteService.Model
{
    public enum ReceiverExceptionType
    {
        Unknown,
        PortIsBusy
    }
}
