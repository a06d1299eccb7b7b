/*
 * Holds what each receiver shares: its config, its port, its reported version and serial number,
 * and the last state set on it. It also raises the receiver's events. Subclasses report key
 * presses through OnStudentKeyPressed or OnRemotePacketReceived, and the remote number is moved by
 * the config's prefix before listeners get the packet. Dispose releases the port only if it is
 * disposable.
 */
using System;
using CommonLib.SyretiaSerialProtocol;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;

namespace RemoteService.Model
{
    /// <summary>
    /// What every receiver shares: its config, its port, what it tells of itself, the last state
    /// set on it and its events. Remote numbers get the config's prefix on their way out.
    /// </summary>
    public abstract class ReceiverBase
    {
        protected ReceiverConfigItem config;
        protected ReceiverState state;
        protected ICommunicationPort port;
        protected string softwareVersion = String.Empty;
        protected string serialNumber = String.Empty;

        public event RemotePacketReceivedHandler RemotePacketReceived;
        public event EventHandler StateChanged;

        protected ReceiverBase(ReceiverConfigItem config, ReceiverState state)
        {
            this.config = config;
            this.state = state;
        }

        public ReceiverConfigItem Config
        {
            get { return config; }
        }

        public ReceiverState GetLastState()
        {
            return state;
        }

        public string GetPortName()
        {
            return port.PortName;
        }

        public string GetSoftwareVersion()
        {
            return softwareVersion;
        }

        public string GetSerialNumber()
        {
            return serialNumber;
        }

        /// <summary>
        /// Each config setter raises ConfigChanged only when its value differs, so this call raises
        /// it zero, one or two times.
        /// </summary>
        public void SetPrefix(bool usePrefix, int prefix)
        {
            config.UsePrefix = usePrefix;
            config.Prefix = prefix;
        }

        /// <summary>
        /// A key pressed on a student's remote: a login during the login period, else an answer.
        /// </summary>
        protected void OnStudentKeyPressed(int remoteID, int questionNumber, int answer)
        {
            // During the login period any key press becomes a login, and the question number and
            // answer are dropped.
            if (state.TestMode == ReceiverTestMode.LoginPeriod)
            {
                OnRemotePacketReceived(new LoginPacket() { RemoteNumber = remoteID });
                return;
            }
            AnswerPacket packet = new AnswerPacket() { RemoteNumber = remoteID, QuestionNumber = questionNumber };
            packet.Answers.Add(answer);
            OnRemotePacketReceived(packet);
        }

        protected void OnRemotePacketReceived(RemotePacket packet)
        {
            // With UsePrefix on and Prefix 2, remote 15 goes out as 2015; with UsePrefix off,
            // GetPrefix is 0 and the number is unchanged. The packet itself is changed, so passing
            // it here twice would add the prefix twice.
            packet.RemoteNumber += config.GetPrefix() * ReceiverConfigItem.PrefixStep;
            if (RemotePacketReceived != null)
            {
                RemotePacketReceived((IRemotePacket)packet);
            }
        }

        public void Dispose()
        {
            IDisposable disposablePort = port as IDisposable;
            if (disposablePort != null)
            {
                disposablePort.Dispose();
            }
        }

        protected void OnStateChanged()
        {
            if (StateChanged != null)
            {
                StateChanged(this, EventArgs.Empty);
            }
        }
    }
}
