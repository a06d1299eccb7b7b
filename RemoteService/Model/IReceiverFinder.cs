/*
 * Reports receivers appearing and disappearing, together with the receiver type.
 */
namespace RemoteService.Model
{
    public delegate void ReceiverChangedEventHandler(DeviceInfo receiver, ReceiverType type);

    public interface IReceiverFinder
    {
        event ReceiverChangedEventHandler ReceiverFound;
        event ReceiverChangedEventHandler ReceiverLost;
    }
}
