/*
 * Keeps the list of connected receivers and summarizes them for the rest of the service. Adding or
 * removing a receiver subscribes or unsubscribes its config change event and reruns the same
 * handler. That handler recomputes the handled device count through ReceiverPrefixManager and
 * raises the change events. Queries such as GetReceiversInfo, GetSettingsErrors and GetPortNames
 * read the current list, and SetReceiverState pushes one state to every receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteService.Model.Packets;
using log4net;

namespace RemoteService.Model
{
    public class ReceiverManager : IDisposable
    {
        static ILog log = LogManager.GetLogger(typeof(ReceiverManager));

        public event EventHandler HandledDevicesCountChanged;
        public event EventHandler ConfigurationChanged;

        private List<IReceiver> receiverList = new List<IReceiver>();
        private static object receiverDriverLockObject = new object();

        /// <summary>
        /// Remembered even when pushing the state to some receiver fails; GetLastState returns it,
        /// and it holds the default value until SetReceiverState is first called.
        /// </summary>
        private ReceiverState lastState;

        /// <summary>
        /// Starts at 0, so the first recompute that yields a different number raises
        /// HandledDevicesCountChanged.
        /// </summary>
        private int handledDevicesCount;

        public ReceiverManager()
        {
        }

        public ReceiverState GetLastState()
        {
            return lastState;
        }

        /// <summary>
        /// Metoda pro vyvolání události HandledDevicesCountChanged.
        /// </summary>
        private void OnHandledDevicesCountChanged()
        {
            if (this.HandledDevicesCountChanged != null)
            {
                HandledDevicesCountChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Metoda pro vyvolání události ConfiguracionChanged.
        /// </summary>
        private void OnConfigurationChanged()
        {
            if (this.ConfigurationChanged != null)
            {
                ConfigurationChanged(this, EventArgs.Empty);
            }
        }

        public void AddReceiver(IReceiver receiver)
        {
            receiverList.Add(receiver);
            receiver.Config.ConfigChanged += new EventHandler(Config_ConfigChanged);
            // Called directly so that the count and the listeners reflect the new receiver at
            // once, instead of waiting for its first config change.
            Config_ConfigChanged(this, EventArgs.Empty);
        }

        void Config_ConfigChanged(object sender, EventArgs e)
        {
            // Pokud je zvolena validní konfigurace, pomocí posunutí prefixu zjistím, 
            // v jakém rozmezí se budou pohybovat sériová čísla. Pokud nebude zvolena validní 
            // konfigurace, spočte se default hodnota.
            int newHandledDevicesCount = ReceiverPrefixManager.GetDefaultDeviceCount(receiverList);
            // HandledDevicesCountChanged fires only when the count actually changes, while
            // ConfigurationChanged fires on every call.
            if (handledDevicesCount != newHandledDevicesCount)
            {
                handledDevicesCount = newHandledDevicesCount;
                OnHandledDevicesCountChanged();
            }
            OnConfigurationChanged();
        }

        public void RemoveReceiver(IReceiver receiver)
        {
            // Removed from the list before recomputing so the new count excludes it, and disposed
            // last: the manager owns the receivers it is given.
            receiverList.Remove(receiver);
            // A new delegate still unsubscribes, because delegates compare equal when their target
            // and method match.
            receiver.Config.ConfigChanged -= new EventHandler(Config_ConfigChanged);
            Config_ConfigChanged(this, EventArgs.Empty);
            receiver.Dispose();
        }

        /// <summary>
        /// Set the receiver state. True, if sucessfull.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool SetReceiverState(ReceiverState state)
        {
            bool success = true;
            lastState = state;
            // A receiver that throws is logged and skipped; the rest still get the state, and the
            // method returns false.
            foreach (IReceiver receiver in receiverList)
            {
                try
                {
                    receiver.StartTest(state);
                }
                catch (Exception ex)
                {
                    success = false;
                    log.Error("Cannot set receiver state", ex);
                }
            }
            return success;
        }

        /// <summary>
        /// Metoda vrací počet devices, jejichž odpověď se bude handlovat v programu.
        /// </summary>
        /// <returns></returns>
        public int GetHandledDevicesCount()
        {
            return handledDevicesCount;
        }

        public ReceiverSettingsErrors GetSettingsErrors()
        {
            return ReceiverPrefixManager.ValidateSettings(this.receiverList);
        }

        /// <summary>
        /// Vrací list svých portů (stringů).
        /// </summary>
        /// <returns></returns>
        public List<string> GetPortNames()
        {
            // The order follows the order in which receivers were added.
            return this.receiverList.Select(x => x.GetPortName()).ToList();
        }

        /// <summary>
        /// Metoda vrací ReceiversInfo.
        /// </summary>
        /// <returns></returns>
        public ReceiversInfoPacket GetReceiversInfo()
        {
            return new ReceiversInfoPacket
            {
                NumberOfDevices = this.GetHandledDevicesCount(),
                ConnectedReceivers = this.receiverList.Select( x => x.GetReceiverType()).ToList(),
                Functionality = this.getOverallFunctionality()
            };
        }

        // Funkce vrací správné funkcionality.
        private Dictionary<string, object> getOverallFunctionality()
        {
            if (this.receiverList.Count > 0)
            {
                // Priority is T01, then T02, then T03 for anything else: one T01 among several T02
                // receivers selects the T01 functionality.
                if (this.receiverList.Count(x => x.GetReceiverType() == ReceiverType.T01) > 0)
                {
                    return T01.ReceiverT01.GetFunctionality();
                }
                if (this.receiverList.Count(x => x.GetReceiverType() == ReceiverType.T02) > 0)
                {
                    return T02.ReceiverT02.GetFunctionality();
                }
                return T03.ReceiverT03.GetFunctionality();
            }
            // vrácení default funkcionality => všude false.
            return new Dictionary<string,object>();
        }

        public void Dispose()
        {
            // Disposes every receiver but leaves them in the list.
            foreach (var receiver in receiverList)
            {
                receiver.Dispose();
            }
        }
    }
}
