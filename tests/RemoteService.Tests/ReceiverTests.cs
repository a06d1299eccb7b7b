/*
 * Checks each receiver type without hardware. T01 and T03 read from MockedSerialPort; T02 reads
 * from MockedProtocolEngineT02, or from the port through its real protocol engine. Input goes in
 * through the mocks' Fake methods. Output is seen as the IRemotePacket objects raised, the
 * commands or frames written, and the receiver's state. A configured prefix adds thousands to
 * remote numbers, so prefix 2 with remote 5 gives 2005. The last tests cover
 * ReceiverPrefixManager's settings checks and device count, and the feature limits ReceiverManager
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib.SyretiaSerialProtocol;
using CommonLib.SyretiaSerialProtocol.APPackets;
using CommonLib.SyretiaSerialProtocol.NetPackets;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.Model.Mockery;
using RemoteService.Model.Packets;
using RemoteService.Model.T01;
using RemoteService.Model.T02;
using RemoteService.Model.T02.Protocol;
using RemoteService.Model.T03;
using Xunit;

/// <summary>
/// The receivers over the project's mocked ports and engines.
/// </summary>
public class ReceiverTests
{
    /// <summary>
    /// Concatenates raw byte pieces in order, so net packets with any header can be framed.
    /// </summary>
    private class RawPayload : PacketPayloadBase
    {
        private byte[] bytes;

        public RawPayload(params byte[][] parts)
        {
            bytes = parts.SelectMany(x => x).ToArray();
        }

        public override byte[] ToByteArray()
        {
            return bytes;
        }
    }

    private static List<IRemotePacket> collect(IReceiver receiver)
    {
        List<IRemotePacket> packets = new List<IRemotePacket>();
        // Subscribes List.Add directly, so packets are kept in the order the receiver raises them.
        receiver.RemotePacketReceived += packets.Add;
        return packets;
    }

    private static ReceiverConfigItem prefixed(int prefix)
    {
        return new ReceiverConfigItem("hash") { UsePrefix = true, Prefix = prefix };
    }

    [Fact]
    public void T01KeysBecomeAnswersTeacherKeysAndLoginsWithThePrefix()
    {
        MockedSerialPort port = new MockedSerialPort();
        ReceiverT01 receiver = new ReceiverT01(prefixed(2), port);
        List<IRemotePacket> packets = collect(receiver);

        port.FakeDataReceived(ReceiverPanelTests.T01Bytes(5, 3), 6);
        // The remote byte is not 255 minus 5, so this frame must be dropped.
        port.FakeDataReceived(new byte[] { 0xFF, 0xFF, 5, 5, 3, 0xFC }, 6);
        port.FakeDataReceived(ReceiverPanelTests.T01Bytes(0, (int)TeacherKeyCode.MediaLouder), 6);
        ReceiverState login = new ReceiverState() { TestMode = ReceiverTestMode.LoginPeriod };
        // Once the login period starts, a key press counts as a login rather than an answer.
        receiver.StartTest(login);
        port.FakeDataReceived(ReceiverPanelTests.T01Bytes(7, 1), 6);

        // Four frames give three packets: answer 2005, the teacher key as remote 2000 and login
        // 2007; GetLastState then returns the very object given to StartTest.
        Assert.Equal(3, packets.Count);
        AnswerPacket answer = (AnswerPacket)packets[0];
        Assert.Equal(2005, answer.RemoteNumber);
        Assert.Equal(new List<int> { 3 }, answer.Answers);
        Assert.Equal(TeacherKeyCode.MediaLouder, ((TeacherPacket)packets[1]).KeyCode);
        Assert.Equal(2000, packets[1].RemoteNumber);
        Assert.IsType<LoginPacket>(packets[2]);
        Assert.Equal(2007, packets[2].RemoteNumber);
        Assert.Same(login, receiver.GetLastState());
    }

    [Fact]
    public void T02SendsConnectStateAndDeviceCountCommands()
    {
        MockedProtocolEngineT02 engine = new MockedProtocolEngineT02();
        List<string> commands = new List<string>();
        engine.SendCommandIndication += (b0, b1) => commands.Add(String.Format("{0:X2} {1:X2}", b0, b1));
        // The handler is attached before construction, so the constructor's own command, 10 00,
        // comes first.
        ReceiverT02 receiver = new ReceiverT02(new ReceiverConfigItem("hash"), engine);

        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.NoTest });
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.LoginPeriod });
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.Answers });
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.TestSingleQuestion, QuestionNumber = 5 });
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.TestSingleQuestion, QuestionNumber = 5, MultiAnswer = true });
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.TestSingleQuestion, QuestionNumber = 5, AnswerMode = ReceiverAnswerMode.Numeric, MultiAnswer = true });
        receiver.SetNumberOfDevices(300);

        // The states then give 20 00 to 40 00; a single question puts its number, 5, in the second
        // byte and its answer mode in the low digit of the first (50, 51, 52); 300 is 0x12C,
        // giving 61 2C.
        Assert.Equal(new string[] { "10 00", "20 00", "30 00", "40 00", "50 05", "51 05", "52 05", "61 2C" }, commands);
        Assert.Equal(300, receiver.Config.MaxID);
    }

    [Fact]
    public void T02AnswersTeacherKeysLoginsAndConnection()
    {
        MockedProtocolEngineT02 engine = new MockedProtocolEngineT02();
        ReceiverT02 receiver = new ReceiverT02(prefixed(1), engine);
        List<IRemotePacket> packets = collect(receiver);
        int stateChanges = 0;
        receiver.StateChanged += delegate { stateChanges++; };

        engine.FakeAnswerReceived(12, 4, 2);
        // Remote 0 carries teacher keys, and only one of these three yields a packet, a
        // TeacherPacket with MediaPlayPause.
        engine.FakeAnswerReceived(0, 0, 10);
        engine.FakeAnswerReceived(0, 0, 6);
        engine.FakeAnswerReceived(0, 0, 12);
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.LoginPeriod });
        engine.FakeAnswerReceived(13, 0, 1);
        engine.FakeConnectionResponseReceived();

        // With prefix 1 come answer 1012 for question 4, the teacher key and login 1013; only one
        // StateChanged is raised across the login start and the connection response.
        Assert.Equal(3, packets.Count);
        AnswerPacket answer = (AnswerPacket)packets[0];
        Assert.Equal(1012, answer.RemoteNumber);
        Assert.Equal(4, answer.QuestionNumber);
        Assert.Equal(new List<int> { 2 }, answer.Answers);
        Assert.Equal(TeacherKeyCode.MediaPlayPause, ((TeacherPacket)packets[1]).KeyCode);
        Assert.Equal(1013, ((LoginPacket)packets[2]).RemoteNumber);
        Assert.Equal(1, stateChanges);
    }

    [Fact]
    public void T02OverItsProtocolEngine()
    {
        MockedSerialPort port = new MockedSerialPort();
        List<byte[]> sent = new List<byte[]>();
        port.DataSentIndication += (array, size) => sent.Add(array.Take(size).ToArray());
        ReceiverT02 receiver = new ReceiverT02(new ReceiverConfigItem("hash"), port);
        List<IRemotePacket> packets = collect(receiver);

        // The third byte is the XOR of the other four; the remote byte 0x85 comes out whole as
        // 133, while 0x84 and 0x82 give question 4 and answer 2.
        byte[] answerBytes = { 0x01, 0x85, 0x01 ^ 0x85 ^ 0x84 ^ 0x82, 0x84, 0x82 };
        port.FakeDataReceived(answerBytes, answerBytes.Length);

        // The only bytes written are the constructor's connect command 10 00 followed by its XOR,
        // 10.
        Assert.Equal(new byte[] { 0x10, 0x00, 0x10 }, sent.Single());
        AnswerPacket answer = (AnswerPacket)packets.Single();
        Assert.Equal(133, answer.RemoteNumber);
        Assert.Equal(4, answer.QuestionNumber);
        Assert.Equal(new List<int> { 2 }, answer.Answers);
    }

    private static List<byte[]> sentFrames(MockedSerialPort port)
    {
        List<byte[]> frames = new List<byte[]>();
        // Decodes whatever the receiver writes into frames, each holding the command byte then the
        // payload; the second handler does nothing.
        APProtocol protocol = new APProtocol((packet, size) => frames.Add(packet.Take(size).ToArray()), delegate { });
        port.DataSentIndication += protocol.NewByteArray;
        return frames;
    }

    [Fact]
    public void T03AsksForVersionAndAddressAndSendsStatesAndDeviceCount()
    {
        MockedSerialPort port = new MockedSerialPort();
        List<byte[]> frames = sentFrames(port);
        ReceiverT03 receiver = new ReceiverT03(new ReceiverConfigItem("hash"), port);
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.TestSingleQuestion, QuestionNumber = 7, MultiAnswer = true, TestID = 42 });
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.LoginPeriod });
        receiver.StartTest(new ReceiverState() { TestMode = ReceiverTestMode.NoTest });
        receiver.SetNumberOfDevices(120);

        // Construction asks first for the software version and then for the network address, each
        // in a frame with no payload.
        Assert.Equal(new byte[] { (byte)APPacketType.SoftwareVersion }, frames[0]);
        Assert.Equal(new byte[] { (byte)APPacketType.NetworkAddress }, frames[1]);
        // Frames 2 to 4 are the three states in order, each parsed from offset 1, past the command
        // byte; frame 5 carries the device count.
        List<CommonStateV2> states = frames.Skip(2).Take(3).Select(delegate(byte[] frame)
        {
            Assert.Equal((byte)APPacketType.CommonState, frame[0]);
            CommonStateV2 state = new CommonStateV2();
            state.ParseFromArray(frame, 1);
            return state;
        }).ToList();
        Assert.Equal("CommonState: SingleQuestionTest, TestID: 42, PowerDown: 0, AnswerType: AbcMulti, QuestionNumber: 7", states[0].ToString());
        Assert.Equal(CommonStateTestType.LoginPeriod, states[1].TestType);
        Assert.Equal(CommonStateTestType.NoTest, states[2].TestType);
        Assert.Equal(120, ((MaxRemotePacket)new APPacket(frames[5], 0).Payload).MaxRemote);
    }

    private static byte[] netPacket(NetPacketType type, byte[] payload)
    {
        byte[] header = { 0, 0, 0x21, 0, 0, 0, 1, 0x00, 0xAB, 0x00, 0x07, 9 };
        // A NetworkPacket frame holding the fixed header, then the net packet type byte, then the
        // payload.
        return ReceiverPanelTests.Frame(APPacketType.NetworkPacket, new RawPayload(header, new byte[] { (byte)type }, payload));
    }

    [Fact]
    public void T03NetPacketsBecomeAnswersPresenceAndLoginsWhateverComesBetween()
    {
        MockedSerialPort port = new MockedSerialPort();
        ReceiverT03 receiver = new ReceiverT03(prefixed(1), port);
        List<IRemotePacket> packets = collect(receiver);
        DateTime time = new DateTime(2026, 1, 1, 10, 20, 30, 450);
        LoginPacketV2 login = new LoginPacketV2() { Valid = true, Index = "I1", Forname1 = "Jan", Surname1 = "Novak" };
        LoginPacketV2 longLogin = new LoginPacketV2() { Valid = true, Index = "I23456789012", Forname1 = "Bartholomew", Surname1 = "Montgomery-Fairbanks" };

        byte[] answer = netPacket(NetPacketType.AnswerSingleQuestion, new AnswerSQPacketV2(new List<byte> { 1, 3 }, "A1", time).ToByteArray());
        byte[] broken = (byte[])answer.Clone();
        // Flipping one bit near the end invalidates the frame, so it must yield nothing.
        broken[broken.Length - 2] ^= 0x01;
        // A damaged frame, bytes with no begin character and a frame cut off after an escape
        // character come first; the parser must recover and still read every later frame.
        foreach (byte[] bytes in new byte[][] {
            broken,
            new byte[] { 1, 2, 3 },
            new byte[] { APProtocol.beginChar, 1, APProtocol.escapeChar },
            answer,
            netPacket(NetPacketType.HandUpPacket, new byte[] { 0x48, 0x31, 0, 0, 0, 0, 0, 0, 10, 20, 30, 45 }),
            netPacket(NetPacketType.LoginPacket, login.ToByteArray()),
            netPacket(NetPacketType.LoginPacket, longLogin.ToByteArray()) })
        {
            port.FakeDataReceived(bytes, bytes.Length);
        }

        // Four packets result: the answer, the hand-up as a PresencePacket, and both logins.
        Assert.Equal(4, packets.Count);
        AnswerPacket answerPacket = (AnswerPacket)packets[0];
        // With prefix 1 the remote becomes 1007, and the serial number 0xAB0007 is carried over
        // from the header.
        Assert.Equal(1007, answerPacket.RemoteNumber);
        Assert.Equal(0xAB0007u, answerPacket.RemoteSerialNumber);
        Assert.Equal(new List<int> { 1, 3 }, answerPacket.Answers);
        PresencePacket presence = (PresencePacket)packets[1];
        Assert.Equal(1007, presence.RemoteNumber);
        Assert.Equal("H1", presence.IndexNumber);
        Assert.Equal(time.TimeOfDay, presence.Timestamp.TimeOfDay);
        LoginPacket loginPacket = (LoginPacket)packets[2];
        Assert.Equal(1007, loginPacket.RemoteNumber);
        Assert.Equal("Jan Novak", loginPacket.Forname1 + " " + loginPacket.Surname1);
        Assert.Equal("Montgomery-Fairbanks", ((LoginPacket)packets[3]).Surname1);
        // An all-zero result record must give a link quality average of 0 instead of failing.
        Assert.Equal(0, new NetTestResult(new byte[26], 0).LinkQualityAverage);
    }

    [Fact]
    public void PrefixRulesAndTheDeviceCount()
    {
        Func<ReceiverConfigItem, IReceiver> receiver = config => new ReceiverT01(config, new MockedSerialPort());
        IReceiver plain = receiver(new ReceiverConfigItem("a"));
        IReceiver first = receiver(prefixed(1));
        IReceiver second = receiver(new ReceiverConfigItem("c") { UsePrefix = true, Prefix = 2, MaxID = 60 });
        IReceiver overlapping = receiver(prefixed(1));

        // A single receiver needs no prefix; once any receiver uses one, all must, and two with
        // the same prefix overlap.
        Assert.Equal(ReceiverSettingsErrors.None, ReceiverPrefixManager.ValidateSettings(new List<IReceiver> { plain }));
        Assert.Equal(ReceiverSettingsErrors.None, ReceiverPrefixManager.ValidateSettings(new List<IReceiver> { first, second }));
        Assert.Equal(ReceiverSettingsErrors.MissingPrefix, ReceiverPrefixManager.ValidateSettings(new List<IReceiver> { plain, second }));
        Assert.Equal(ReceiverSettingsErrors.OverlappingRanges, ReceiverPrefixManager.ValidateSettings(new List<IReceiver> { first, overlapping }));

        // 2060 is prefix 2 times 1000 plus second's MaxID of 60; with overlapping ranges the count
        // is just 60, and with no receivers it is 0.
        Assert.Equal(2060, ReceiverPrefixManager.GetDefaultDeviceCount(new List<IReceiver> { first, second }));
        Assert.Equal(60, ReceiverPrefixManager.GetDefaultDeviceCount(new List<IReceiver> { first, overlapping, second }));
        Assert.Equal(0, ReceiverPrefixManager.GetDefaultDeviceCount(new List<IReceiver>()));
    }

    [Fact]
    public void FunctionalityComesFromTheFirstTypePresent()
    {
        ReceiverManager manager = new ReceiverManager();
        manager.AddReceiver(new ReceiverT03(new ReceiverConfigItem("t03"), new MockedSerialPort()));
        // Each addition changes the reported single-answer maximum: 255 with T03 alone, 100 once
        // T02 is added, 0 once T01 is.
        Assert.Equal(255, manager.GetReceiversInfo().FeatureSingle123AnswerMaxValue);
        manager.AddReceiver(new ReceiverT02(new ReceiverConfigItem("t02"), new MockedProtocolEngineT02()));
        Assert.Equal(100, manager.GetReceiversInfo().FeatureSingle123AnswerMaxValue);
        manager.AddReceiver(new ReceiverT01(new ReceiverConfigItem("t01"), new MockedSerialPort()));
        Assert.Equal(0, manager.GetReceiversInfo().FeatureSingle123AnswerMaxValue);
        Assert.Equal(6, manager.GetReceiversInfo().FeatureMultiAbcAnswers);
    }
}
