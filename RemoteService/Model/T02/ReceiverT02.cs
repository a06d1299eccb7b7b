/*
 * Drives the two-way T02 receiver through its protocol engine. Commands go out as two bytes: a
 * command nibble with the value's high bits, then the value's low byte. Construction sends
 * Connect, and the reply raises StateChanged. Answers from remote 0 go through the teacher key
 * mapping; answers from other remotes become student key presses. StartTest and SetNumberOfDevices
 * translate the model's settings into commands.
 */
using System.Collections.Generic;
using CommonLib;
using CommonLib.SyretiaSerialProtocol;
using log4net;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;
using RemoteService.Model.T02.Protocol;

namespace RemoteService.Model.T02
{
    /// <summary>
    /// Two-way receiver: the state and the number of devices are sent to it as two-byte
    /// commands.
    /// </summary>
    public class ReceiverT02 : ReceiverBase, IReceiver
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ReceiverT02));

        /// <summary>
        /// First command byte; the codes were chosen here. The low bits of the first byte and the
        /// second byte carry the value: the ReceiverT02TestType and question number of a single
        /// question, the bits 8 to 11 and 0 to 7 of the number of devices.
        /// </summary>
        private enum Command : byte
        {
            Connect = 0x10,
            NoTest = 0x20,
            LoginPeriod = 0x30,
            Answers = 0x40,
            SingleQuestion = 0x50,
            NumberOfDevices = 0x60
        }

        private IProtocolEngineT02 engine;
        private TeacherMappingT02 teacherMapping = new TeacherMappingT02();

        public ReceiverT02(ReceiverConfigItem config, ICommunicationPort port)
            : this(config, new ProtocolEngineT02(port))
        {
        }

        /// <summary>
        /// Taking an engine rather than a port lets the engine be substituted; the port is then
        /// read from it.
        /// </summary>
        public ReceiverT02(ReceiverConfigItem config, IProtocolEngineT02 engine)
            : base(config, new ReceiverState())
        {
            this.engine = engine;
            port = engine.Port;
            engine.AnswerReceived += engine_AnswerReceived;
            engine.ConnectionResponseReceived += engine_ConnectionResponseReceived;
            engine.ErrorReceived += engine_ErrorReceived;
            engine.ProgrammingConfirmation += engine_ProgrammingConfirmation;
            // Sent at construction; the reply arrives through engine_ConnectionResponseReceived.
            sendCommand(Command.Connect, 0);
        }

        public static Dictionary<string, object> GetFunctionality()
        {
            Dictionary<string, object> functionality = new Dictionary<string, object>();
            // ReceiverT02TestType: single or multi ABC answers, or a number from 0 to 100.
            functionality[ReceiversInfoPacket.FeatureSingleAbcAnswersKey] = 6;
            functionality[ReceiversInfoPacket.FeatureMultiAbcAnswersKey] = 6;
            functionality[ReceiversInfoPacket.FeatureSingle123AnswerMinValueKey] = 0;
            functionality[ReceiversInfoPacket.FeatureSingle123AnswerMaxValueKey] = 100;
            return functionality;
        }

        private void sendCommand(Command command, int value)
        {
            // Value bits 8 to 11 are ORed into the command's low nibble, so value must stay below
            // 4096 to leave the command bits intact. For NumberOfDevices 300 (0x12C), the bytes
            // are 0x61 and 0x2C.
            engine.SendCommand((byte)((byte)command | (value >> 8)), (byte)value);
        }

        private void engine_AnswerReceived(int remoteID, byte questionNumber, byte answer)
        {
            if (remoteID == 0)
            {
                // Keys the mapping turns into Undefined are dropped.
                TeacherKeyCode keyCode = teacherMapping.HandleTeacherKey(answer);
                if (keyCode != TeacherKeyCode.Undefined)
                {
                    OnRemotePacketReceived(new TeacherPacket(keyCode) { RemoteNumber = remoteID });
                }
            }
            else
            {
                // Student answers keep the question number the receiver reported.
                OnStudentKeyPressed(remoteID, questionNumber, answer);
            }
        }

        private void engine_ConnectionResponseReceived()
        {
            log.InfoFormat("Receiver on {0} connected", GetPortName());
            OnStateChanged();
        }

        private void engine_ErrorReceived(byte[] array, int size, T02PacketErrorType errorType)
        {
            log.ErrorFormat("{0} on {1}: {2}", errorType, GetPortName(), ArrayUtils.ArrayToHexString(array, size, " "));
        }

        private void engine_ProgrammingConfirmation(int id)
        {
            log.InfoFormat("Remote {0} programmed on {1}", id, GetPortName());
        }

        public ReceiverType GetReceiverType()
        {
            return ReceiverType.T02;
        }

        public void SetNumberOfDevices(int max)
        {
            // The config is updated before the command goes out.
            config.MaxID = max;
            sendCommand(Command.NumberOfDevices, max);
        }

        public void StartTest(ReceiverState state)
        {
            // Modes without a case send nothing, but the state is still stored below.
            switch (state.TestMode)
            {
                case ReceiverTestMode.NoTest:
                    sendCommand(Command.NoTest, 0);
                    break;
                case ReceiverTestMode.LoginPeriod:
                    sendCommand(Command.LoginPeriod, 0);
                    break;
                case ReceiverTestMode.Answers:
                    sendCommand(Command.Answers, 0);
                    break;
                case ReceiverTestMode.TestSingleQuestion:
                    ReceiverT02TestType testType = ReceiverT02TestType.AbcSingle;
                    // Numeric wins over MultiAnswer; with neither set, the test type stays
                    // AbcSingle.
                    if (state.AnswerMode == ReceiverAnswerMode.Numeric)
                        testType = ReceiverT02TestType.Numeric_0_100;
                    else if (state.MultiAnswer)
                        testType = ReceiverT02TestType.AbcMulti;
                    // The test type goes into the first byte's low bits, and only seven bits of
                    // the question number are kept, so question 130 is sent as 2.
                    sendCommand(Command.SingleQuestion, ((int)testType << 8) | (state.QuestionNumber & 0x7F));
                    break;
            }
            // The state is stored after the command is sent.
            this.state = state;
        }
    }
}
