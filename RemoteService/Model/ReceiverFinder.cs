/*
 * Merges the events of the T01, T02 and T03 finders and the manual finder into one ReceiverFound
 * and ReceiverLost pair. Only the manual finder is kept in a field, so manual add and remove
 * requests can reach it.
 */
using RemoteService.Model.T01;
using RemoteService.Model.T02;
using RemoteService.Model.T03;

namespace RemoteService.Model
{
    /// <summary>
    /// Starts the finders of the three receiver types and the manual finder, and passes their
    /// events on.
    /// </summary>
    public class ReceiverFinder : IReceiverFinder
    {
        public event ReceiverChangedEventHandler ReceiverFound;
        public event ReceiverChangedEventHandler ReceiverLost;

        /// <summary>
        /// Kept in a field so ManualTrigger and ManualRemoveTrigger can reach it; the other finders
        /// are not stored here.
        /// </summary>
        private ManualReceiverFinder manualFinder = new ManualReceiverFinder();

        public ReceiverFinder()
        {
            IReceiverFinder[] finders = { new FinderT01(), new FinderT02(), new FinderT03(), manualFinder };
            foreach (IReceiverFinder finder in finders)
            {
                // Subscription happens inside the constructor, but the outer events have no
                // subscribers until it returns, so anything raised in between is dropped.
                finder.ReceiverFound += OnReceiverFound;
                finder.ReceiverLost += OnReceiverLost;
            }
        }

        public void ManualTrigger(string portName, ReceiverType type)
        {
            manualFinder.ManualTrigger(portName, type);
        }

        public void ManualRemoveTrigger(IReceiver receiver)
        {
            manualFinder.ManualRemoveTrigger(receiver);
        }

        public void OnReceiverFound(DeviceInfo receiver, ReceiverType type)
        {
            // With no subscriber the event is null, and the notice is dropped.
            if (ReceiverFound != null)
            {
                ReceiverFound(receiver, type);
            }
        }

        public void OnReceiverLost(DeviceInfo receiver, ReceiverType type)
        {
            if (ReceiverLost != null)
            {
                ReceiverLost(receiver, type);
            }
        }
    }
}
