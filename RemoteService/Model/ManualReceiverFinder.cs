using System;
using System.Collections.Generic;
using System.Linq;
using Timer = System.Timers.Timer;
using System.Timers;
using log4net;
using System.IO.Ports;

namespace RemoteService.Model
{
    /// <summary>
    /// Tracks ports that were added by hand and reports them lost once the OS no longer lists them.
    /// </summary>
    public class ManualReceiverFinder : IReceiverFinder
    {
        private static ILog log =
          LogManager.GetLogger(typeof(ManualReceiverFinder));

        /// <summary>
        /// Událost, která je vyvolána, když je nalezen nový přijímač.
        /// </summary>
        public event ReceiverChangedEventHandler ReceiverFound;

        /// <summary>
        /// Událost, která je vyvolána, když je některý již nalezený přijímač odpojen.
        /// </summary>
        public event ReceiverChangedEventHandler ReceiverLost;

        private Dictionary<DeviceInfo, ReceiverType> manuallyAddedPorts = new Dictionary<DeviceInfo, ReceiverType>();
        private object portsLockObject = new object();
        private Timer timer;

        public ManualReceiverFinder()
        {
            // AutoReset is false, so each tick restarts the timer only after CheckPorts finishes
            // and checks never overlap. Elapsed runs on a thread-pool thread, so the dictionary is
            // only touched under portsLockObject.
            timer = new Timer(1000);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Enabled = true;
            timer.AutoReset = false;
        }

        public void ManualRemoveTrigger(IReceiver receiver)
        {
            if (receiver == null)
            {
                return;
            }

            DeviceInfo di = new DeviceInfo
            {
                PortName = receiver.GetPortName(),
                Pid = 0,
                Vid = 0,
                ProductString = "Manual:" + receiver.GetReceiverType().ToString()
            };

            // Matching is by port name only. The key's type and product string are ignored, and
            // only the first match is removed.
            lock (portsLockObject)
            {
                var keyToDelete = manuallyAddedPorts.Select(x => x.Key).Where(x => x.PortName == receiver.GetPortName()).ToList();
                if (keyToDelete.Count != 0)
                {
                    manuallyAddedPorts.Remove(keyToDelete[0]);
                }
            }

            // ReceiverLost is raised even when no manually added entry matched the port.
            OnReceiverLost(di, receiver.GetReceiverType());
        }

        public void ManualTrigger(string portName, ReceiverType type)
        {
            DeviceInfo di = new DeviceInfo
            {
                PortName = portName,
                Pid = 0,
                Vid = 0,
                ProductString = "Manual:" + type.ToString()
            };
            // Adding the same port and type twice throws, because DeviceInfo is the dictionary
            // key.
            lock (portsLockObject)
            {
                manuallyAddedPorts.Add(di, type);
            }
            OnReceiverFound(di, type);
        }


        public void  CheckPorts()
        {
            List<string> presentPorts = GetPresentPorts();
            List<DeviceInfo> toDelete = new List<DeviceInfo>();
            // Lost keys are gathered first and removed afterwards, because removing while
            // enumerating the dictionary would throw. A copy is enumerated, so ReceiverLost is
            // raised outside the lock.
            List<KeyValuePair<DeviceInfo, ReceiverType>> ports;
            lock (portsLockObject)
            {
                ports = manuallyAddedPorts.ToList();
            }
            foreach (var port in ports)
            {
                // The comparison is an exact, case-sensitive string match against
                // SerialPort.GetPortNames.
                if (presentPorts.Count(x => x == port.Key.PortName) == 0)
                {
                    OnReceiverLost(port.Key, port.Value);
                    toDelete.Add(port.Key);
                }
            }

            lock (portsLockObject)
            {
                foreach (var port in toDelete)
                {
                    manuallyAddedPorts.Remove(port);
                }
            }
 
        }
        
        private List<string> GetPresentPorts()
        {
            return SerialPort.GetPortNames().ToList();
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                CheckPorts();
            }
            finally
            {
                timer.Start();
            }
        }
        /// <summary>
        /// Metoda, která vyvolá událost ReceiverFound.
        /// </summary>
        /// <param name="receiver">Informace o přijímači, který je nově nalezen.</param>
        /// <param name="type">Typ nalezeného přijímače.</param>
        public void OnReceiverFound(DeviceInfo receiver, ReceiverType type)
        {
            if (ReceiverFound != null)
            {
                ReceiverFound(receiver, type);
            }
        }


        /// <summary>
        /// Metoda, která vyvolá událost ReceiverLost.
        /// </summary>
        /// <param name="receiver">Informace o přijímači, který je odpojen.</param>
        /// <param name="type">Typ ztraceného přijímače.</param>
        public void OnReceiverLost(DeviceInfo receiver, ReceiverType type)
        {
            if (ReceiverLost != null)
            {
                ReceiverLost(receiver, type);
            }
        }
    }
}
