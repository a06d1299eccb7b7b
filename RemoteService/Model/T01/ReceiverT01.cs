/*
 * Handles the receive-only T01 receiver. Engine data becomes teacher packets for remote 0 and
 * student key presses for every other remote. Nothing is ever sent to the receiver: setting the
 * device count only updates the config, and starting a test only stores the state.
 */
using System.Collections.Generic;
using CommonLib;
using CommonLib.SyretiaSerialProtocol;
using log4net;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;
using RemoteService.Model.T01.Protocol;

namespace RemoteService.Model.T01
{
    /// <summary>
    /// The oldest receiver: it only receives, so a state set on it is kept but never sent.
    /// </summary>
    public class ReceiverT01 : ReceiverBase, IReceiver
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ReceiverT01));

        private ProtocolEngineT01 engine;

        public ReceiverT01(ReceiverConfigItem config, ICommunicationPort port)
            : base(config, new ReceiverState())
        {
            // The base port field is set before the engine is built on the same port.
            this.port = port;
            engine = new ProtocolEngineT01(port);
            engine.DataReceived += engine_DataReceived;
            engine.ErrorReceived += engine_ErrorReceived;
        }

        public static Dictionary<string, object> GetFunctionality()
        {
            Dictionary<string, object> functionality = new Dictionary<string, object>();
            // Six answer keys, sent as six bits, so one or several of them at once.
            functionality[ReceiversInfoPacket.FeatureSingleAbcAnswersKey] = 6;
            // The same six keys, allowed in combination.
            functionality[ReceiversInfoPacket.FeatureMultiAbcAnswersKey] = 6;
            return functionality;
        }

        private void engine_DataReceived(int remoteID, int remoteData)
        {
            // Remote 0 is the teacher; its data value is used directly as a TeacherKeyCode.
            if (remoteID == 0)
            {
                OnRemotePacketReceived(new TeacherPacket((TeacherKeyCode)remoteData) { RemoteNumber = remoteID });
            }
            else
            {
                // T01 data carries no question number, so 0 is passed.
                OnStudentKeyPressed(remoteID, 0, remoteData);
            }
        }

        private void engine_ErrorReceived(byte[] array, int size, T01PacketErrorType errorType)
        {
            log.ErrorFormat("{0} on {1}: {2}", errorType, GetPortName(), ArrayUtils.ArrayToHexString(array, size, " "));
        }

        public ReceiverType GetReceiverType()
        {
            return ReceiverType.T01;
        }

        public void SetNumberOfDevices(int max)
        {
            // Only the config changes; the receiver is never told.
            config.MaxID = max;
        }

        public void StartTest(ReceiverState state)
        {
            // The state is stored for the base class and never sent.
            this.state = state;
        }
    }
}
