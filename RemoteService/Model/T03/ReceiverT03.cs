/*
 * Drives the T03 radio-network receiver through Engine. At start it asks for the software version
 * and network address; the replies set the version and serial number and raise StateChanged.
 * Network packets from remotes become answer, presence or login packets, and anything else is
 * logged. StartTest and SetNumberOfDevices are sent as APPackets.
 */
using System;
using System.Collections.Generic;
using CommonLib.SyretiaSerialProtocol;
using CommonLib.SyretiaSerialProtocol.APPackets;
using CommonLib.SyretiaSerialProtocol.NetPackets;
using log4net;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;

namespace RemoteService.Model.T03
{
    /// <summary>
    /// Receiver of the radio network: APPackets over Engine. Remotes send their answers, raised
    /// hands and logins as NetPackets.
    /// </summary>
    public class ReceiverT03 : ReceiverBase, IReceiver
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ReceiverT03));

        private Engine engine;

        public ReceiverT03(ReceiverConfigItem config, ICommunicationPort port)
            : base(config, new ReceiverState())
        {
            this.port = port;
            engine = new Engine(port);
            engine.PacketReceived += engine_PacketReceived;
            // These queries are answered asynchronously in engine_PacketReceived, so the version
            // and serial are unset until the replies arrive.
            engine.SendPacket(new APPacket(APPacketType.SoftwareVersion, new EmptyPayload()));
            engine.SendPacket(new APPacket(APPacketType.NetworkAddress, new EmptyPayload()));
        }

        public static Dictionary<string, object> GetFunctionality()
        {
            Dictionary<string, object> functionality = new Dictionary<string, object>();
            // CommonStateAnswerType: single or multi ABC answers, or a number in one answer byte.
            functionality[ReceiversInfoPacket.FeatureSingleAbcAnswersKey] = 6;
            functionality[ReceiversInfoPacket.FeatureMultiAbcAnswersKey] = 6;
            functionality[ReceiversInfoPacket.FeatureSingle123AnswerMinValueKey] = 0;
            functionality[ReceiversInfoPacket.FeatureSingle123AnswerMaxValueKey] = 255;
            return functionality;
        }

        private void engine_PacketReceived(APPacket packet)
        {
            switch (packet.Command)
            {
                case APPacketType.SoftwareVersion:
                    SoftwareVersion version = (SoftwareVersion)packet.Payload;
                    // The version reads as release, a dot, and then revision.
                    softwareVersion = String.Format("{0}.{1}", version.SoftwareRelease, version.SvnRevision);
                    OnStateChanged();
                    break;
                case APPacketType.NetworkAddress:
                    // The receiver's network address serves as its serial number.
                    serialNumber = ((Address)packet.Payload).Value.ToString();
                    OnStateChanged();
                    break;
                case APPacketType.NetworkPacket:
                    // Payloads of NetworkPacket commands are taken to be NetPackets.
                    netPacketReceived((NetPacket)packet.Payload);
                    break;
                default:
                    log.InfoFormat("{0} on {1}", packet, GetPortName());
                    break;
            }
        }

        /// <summary>
        /// Only answers, raised hands and logins reach listeners; NetTestResult and any other type
        /// are only logged.
        /// </summary>
        private void netPacketReceived(NetPacket packet)
        {
            switch (packet.PacketType)
            {
                case NetPacketType.AnswerSingleQuestion:
                    OnRemotePacketReceived(new AnswerPacket(packet));
                    break;
                case NetPacketType.HandUpPacket:
                    OnRemotePacketReceived(new PresencePacket(packet));
                    break;
                case NetPacketType.LoginPacket:
                    OnRemotePacketReceived(new LoginPacket(packet));
                    break;
                default:
                    log.InfoFormat("{0} on {1}", packet, GetPortName());
                    break;
            }
        }

        public ReceiverType GetReceiverType()
        {
            return ReceiverType.T03;
        }

        public void SetNumberOfDevices(int max)
        {
            config.MaxID = max;
            // max is truncated to 16 bits, so 70000 would be sent as 4464.
            engine.SendPacket(new APPacket(APPacketType.SetMaxRemoteNumber, new MaxRemotePacket((ushort)max)));
        }

        public void StartTest(ReceiverState state)
        {
            // Modes without a case, such as NoTest, send this state exactly as constructed.
            CommonStateV2 commonState = new CommonStateV2((uint)state.TestID, 0);
            switch (state.TestMode)
            {
                case ReceiverTestMode.LoginPeriod:
                    commonState.SetLoginPeriod();
                    break;
                case ReceiverTestMode.Answers:
                // Unlike T02, both modes are sent as a single-question test here.
                case ReceiverTestMode.TestSingleQuestion:
                    CommonStateAnswerType answerType = CommonStateAnswerType.AbcSingle;
                    if (state.AnswerMode == ReceiverAnswerMode.Numeric)
                        answerType = CommonStateAnswerType.Numeric;
                    else if (state.MultiAnswer)
                        answerType = CommonStateAnswerType.AbcMulti;
                    // The question number is truncated to a byte, so 300 is sent as 44.
                    commonState.SetSingleQuestionTest(answerType, (byte)state.QuestionNumber);
                    break;
            }
            // A state is sent for every mode, and then stored.
            engine.SendPacket(new APPacket(APPacketType.CommonState, commonState));
            this.state = state;
        }
    }
}
