using System;

namespace CommonLib.SyretiaSerialProtocol.APPackets
{
    /// <summary>
    /// Represents common state packet as described in
    /// "DPC-(0008)-DP122 Serial Protocol.doc"
    /// in section "COMMON STATE SETTING"
    /// </summary>
    public class CommonStateV2 : PacketPayloadBase
    {
        /// <summary>
        /// Layout is 9 bytes: [0] test type, [1..4] TestID in the EndianConverter true byte order,
        /// [5] answer type, [6..7] test parameters, [8] power-down time.
        /// </summary>
        private byte[] body;

        /// <summary>
        /// Gets or sets power down time.
        /// </summary>
        public byte PowerDownTime
        {
            get { return body[Size - 1]; }
            set { body[Size - 1] = value; }
        }

        /// <summary>
        /// Gets or sets test type.
        /// </summary>
        public CommonStateTestType TestType
        {
            get { return (CommonStateTestType)body[0]; }
            set { body[0] = (byte)value; }
        }

        /// <summary>
        /// Gets or sets answer type.
        /// </summary>
        public CommonStateAnswerType AnswerType
        {
            get { return (CommonStateAnswerType)body[5]; }
            set { body[5] = (byte)value; }
        }

        /// <summary>
        /// Sets device for autotest mode
        /// </summary>
        public void SetAutoTestingData(byte data)
        {
            // The top 24 bits of TestID are set to ones and the low byte carries the data. For
            // example, 0x2A gives 0xFFFFFF2A.
            TestID = 0xFFFFFF00 | data;
        }

        /// <summary>
        /// gets auto testing data
        /// </summary>
        public byte GetAutoTestingData()
        {
            return (byte)(TestID & 0xFF);
        }

        /// <summary>
        /// Gets or sets testID.
        /// </summary>
        public uint TestID
        {
            get { return EndianConverter.ToUInt32(body, 1, true); }
            set
            {
                byte[] testIDarray = EndianConverter.ToByteArray(value, true);
                Array.Copy(testIDarray, 0, body, 1, testIDarray.Length);
            }
        }

        /// <summary>
        /// Gets size of common state packet (bytesCount).
        /// </summary>
        override public int Size
        {
            get { return 9; }
        }

        /// <summary>
        /// Initializes a new instance of the CommonState class.
        /// </summary>
        public CommonStateV2()
            : this(0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommonState class.
        /// </summary>
        /// <param name="testID">Test identifier.</param>
        /// <param name="powerDownTime">Power down time.</param>
        public CommonStateV2(uint testID, byte powerDownTime)
        {
            body = new byte[Size];
            PowerDownTime = powerDownTime;
            TestID = testID;

            // Called last so that a new instance always starts in NoTest with bytes 5 to 7 zeroed.
            SetNoTest();
        }

        private void clearTestInfo()
        {
            // Clears bytes 5 to 7 only. TestID and power-down time are kept.
            for (int i = 5; i < (Size - 1); i++)
            {
                body[i] = 0;
            }
        }

        /// <summary>
        /// Sets no test mode.
        /// </summary>
        public void SetNoTest()
        {
            clearTestInfo();
            TestType = CommonStateTestType.NoTest;
        }

        /// <summary>
        /// Sets login period.
        /// </summary>
        public void SetLoginPeriod()
        {
            clearTestInfo();
            TestType = CommonStateTestType.LoginPeriod;
        }

        /// <summary>
        /// Sets single question test.
        /// </summary>
        public void SetSingleQuestionTest(CommonStateAnswerType answerType, byte questionNumber)
        {
            clearTestInfo();
            TestType = CommonStateTestType.SingleQuestionTest;
            AnswerType = answerType;
            body[6] = questionNumber;
        }

        /// <summary>
        /// Sets self paste test.
        /// </summary>
        public void SetSelfPasteTest(CommonStateAnswerType answerType, byte numberOfQuestions, byte correctAnswerCount)
        {
            clearTestInfo();
            TestType = CommonStateTestType.SelfPasteTest;
            AnswerType = answerType;
            body[6] = numberOfQuestions;
            body[7] = correctAnswerCount;
        }

        override public void ParseFromArray( byte[] array, int offset )
        {
            // The payload has to run exactly to the end of the array, so any trailing bytes cause
            // a throw.
            if (array.Length - offset != Size) 
                throw new ArgumentException();
            
            // At offset 0 the caller's array is adopted without copying, so later setters write
            // into it.
            if (offset == 0)
                body = array;
            else
            {
                body = new byte[Size];
                Array.Copy( array, offset, body, 0, Size );
            }
        }

        override public byte[] ToByteArray()
        {
            // Returns the live body array, so any change to the result also changes this packet.
            return body;
        }

        override public string ToString()
        {
            String str = String.Format("CommonState: {0}, TestID: {1}, PowerDown: {2}, ", TestType, TestID, PowerDownTime);
            String str2 = String.Empty;
            switch (TestType)
            {
                case CommonStateTestType.SingleQuestionTest:
                    str2 = String.Format("AnswerType: {0}, QuestionNumber: {1}", AnswerType, body[6]);
                    break;
                case CommonStateTestType.SelfPasteTest:
                    str2 = String.Format("AnswerType: {0}, NumberOfQuestions: {1}, CorrectAnswerCount: {2}", AnswerType, body[6], body[7]);
                    break;
                default:
                    break;
            }
            return str + str2;
        }
    }
}
