using System;

namespace RemoteService.Model
{
    /// <summary>
    /// A snapshot of the receiver test configuration. Equals compares it field by field.
    /// </summary>
    public class ReceiverState : IEquatable<ReceiverState>
    {
        /// <summary>
        /// Question number, range <0, 0x1FF>
        /// </summary>
        public int QuestionNumber { get; set; }

        /// <summary>
        /// Is question a single or multi answer question
        /// </summary>
        public bool MultiAnswer { get; set; }

        /// <summary>
        /// Number of possible answer for given question <1,6>.
        /// </summary>
        public int NumberOfPossibleAnswers { get; set; }

        /// <summary>
        /// Position of numbers on remote control depending on test configuration.
        /// </summary>
        public ReceiverAnswerMode AnswerMode { get; set; }

        /// <summary>
        /// Test mode as used by Protocol.
        /// </summary>
        public ReceiverTestMode TestMode { get; set; }

        /// <summary>
        /// Represents test ID acording to 'DP122 Serial Protocol.doc'.
        /// Must be greater than zero.
        /// </summary>
        public int TestID { get; set; }

        /// <summary>
        /// Default constructor.
        /// Constructs a default instance of the ReceiverState.
        /// </summary>
        public ReceiverState()
        {
            QuestionNumber = 0;
            MultiAnswer = false;
            NumberOfPossibleAnswers = 6;
            AnswerMode = ReceiverAnswerMode.Abc;
            TestMode = ReceiverTestMode.NoTest;
            // TestID 0 falls outside the documented "greater than zero" range, so it has to be set
            // before use.
            TestID = 0;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public ReceiverState(ReceiverState state)
        {
            // Every field is a value type or an enum, so this copy shares nothing with the source.
            QuestionNumber = state.QuestionNumber;
            MultiAnswer = state.MultiAnswer;
            NumberOfPossibleAnswers = state.NumberOfPossibleAnswers;
            AnswerMode = state.AnswerMode;
            TestMode = state.TestMode;
            TestID = state.TestID;
        }


        #region IEquatable<ReceiverState> Members

        /// <summary>
        /// This overloads only the IEquatable method. Object.Equals and GetHashCode are not
        /// overridden, so collections that use them still compare by reference. Passing null
        /// throws.
        /// </summary>
        public bool Equals(ReceiverState other)
        {
            return QuestionNumber == other.QuestionNumber &&
                   MultiAnswer == other.MultiAnswer &&
                   NumberOfPossibleAnswers == other.NumberOfPossibleAnswers &&
                   AnswerMode == other.AnswerMode &&
                   TestMode == other.TestMode &&
                   TestID == other.TestID;
        }

        public override string ToString()
        {
            return String.Format("TestMode:{0}, Question:{1}, AnswerMode:{2}, Multi:{3}, PossibleAnswers:{4}, TestID:{5}",
                TestMode, QuestionNumber, AnswerMode, MultiAnswer, NumberOfPossibleAnswers, TestID);
        }

        #endregion
    }
}
