/*
 * Holds what the receiver side reports: a device count, the type of each connected receiver, and a
 * dictionary of named feature values that the typed Feature properties read with a default when a
 * key is absent. The XML-RPC client sends it to the server when subjects connect and when
 * receivers change, and the listener counts its T02 entries to decide on multi-answer mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RemoteService.Model.Packets
{
    /// <summary>
    /// Describes the connected receivers; the Feature properties read optional entries from
    /// Functionality.
    /// </summary>
    public class ReceiversInfoPacket : ISocketPacket
    {
        #region ISocketPacket Members
        public SocketPacketType SocketPacketType
        {
            // A fixed value, so code holding an ISocketPacket can tell this packet apart without a
            // type test.
            get { return SocketPacketType.ReceiversInfoPacket; }
        }
        #endregion

        /// <summary>
        /// Set separately from ConnectedReceivers; nothing here keeps it equal to
        /// ConnectedReceivers.Count.
        /// </summary>
        public int NumberOfDevices { get; set; }
        /// <summary>
        /// A list, so one type can appear several times, one entry per receiver.
        /// </summary>
        public List<ReceiverType> ConnectedReceivers { get; set; }
        /// <summary>
        /// Each Feature property below returns false or 0 when its key is missing, but casts the
        /// stored value directly, so a value of another type, such as a long where int is read,
        /// throws InvalidCastException.
        /// </summary>
        public Dictionary<String, object> Functionality { get; set; }

        /// <summary>
        /// Starting both collections empty lets the Feature getters and ToString run on a new
        /// instance; a null assigned later through a setter makes them throw instead.
        /// </summary>
        public ReceiversInfoPacket()
        {
            NumberOfDevices = 0;
            ConnectedReceivers = new List<ReceiverType>();
            Functionality = new Dictionary<string, object>();
        }

        /// <summary>
        /// These keys are public static fields that are not readonly, so any code can change them
        /// and alter every lookup.
        /// </summary>
        public static String FeatureTestSelfPaceKey = "TestSelfPace";
        public Boolean FeatureTestSelfPace
        {
            get
            {
                // The default string comparer is ordinal and case-sensitive, so an entry stored as
                // "testselfpace" is not found and the getter returns false.
                if (!Functionality.ContainsKey(FeatureTestSelfPaceKey))
                {
                    return false;
                }
                // A key stored with a null value throws NullReferenceException on unboxing rather
                // than returning false.
                return (Boolean)Functionality[FeatureTestSelfPaceKey];
            }
        }

        public static String FeatureSingleAbcAnswersKey = "SingleAbcAnswers";
        /// <summary>
        /// A result of 0 does not tell a missing key from a stored 0; check
        /// Functionality.ContainsKey with the key field when that matters.
        /// </summary>
        public int FeatureSingleAbcAnswers
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureSingleAbcAnswersKey))
                {
                    return 0;
                }
                return (int)Functionality[FeatureSingleAbcAnswersKey];
            }
        }

        public static String FeatureMultiAbcAnswersKey = "MultiAbcAnswers";
        public int FeatureMultiAbcAnswers
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureMultiAbcAnswersKey))
                {
                    return 0;
                }
                return (int)Functionality[FeatureMultiAbcAnswersKey];
            }
        }

        /// <summary>
        /// The minimum and maximum are read independently and nothing checks that min is at most
        /// max; with both keys missing, both read 0.
        /// </summary>
        public static String FeatureSingle123AnswerMinValueKey = "Single123AnswerMinValue";
        public int FeatureSingle123AnswerMinValue
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureSingle123AnswerMinValueKey))
                {
                    return 0;
                }
                return (int)Functionality[FeatureSingle123AnswerMinValueKey];
            }
        }

        public static String FeatureSingle123AnswerMaxValueKey = "Single123AnswerMaxValue";
        public int FeatureSingle123AnswerMaxValue
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureSingle123AnswerMaxValueKey))
                {
                    return 0;
                }
                return (int)Functionality[FeatureSingle123AnswerMaxValueKey];
            }
        }

        public static String FeatureMulti123AnswerCountKey = "Multi123AnswerCount";
        /// <summary>
        /// Same pattern as the other int features: a stored int 4 returns 4, a missing key returns
        /// 0.
        /// </summary>
        public int FeatureMulti123AnswerCount
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureMulti123AnswerCountKey))
                {
                    return 0;
                }
                return (int)Functionality[FeatureMulti123AnswerCountKey];
            }
        }

        public static String FeatureMulti123AnswerMinValueKey = "Multi123AnswerMinValue";
        public int FeatureMulti123AnswerMinValue
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureMulti123AnswerMinValueKey))
                {
                    return 0;
                }
                return (int)Functionality[FeatureMulti123AnswerMinValueKey];
            }
        }

        /// <summary>
        /// Declared with string rather than String; both name the same type, so lookups are
        /// unaffected.
        /// </summary>
        public static string FeatureMulti123AnswerMaxValueKey = "Multi123AnswerMaxValue";
        public int FeatureMulti123AnswerMaxValue
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureMulti123AnswerMaxValueKey))
                {
                    return 0;
                }
                return (int)Functionality[FeatureMulti123AnswerMaxValueKey];
            }
        }

        public static String FeatureVotingKey = "Voting";
        /// <summary>
        /// As with the other Boolean features, false covers both a missing key and a stored false.
        /// </summary>
        public Boolean FeatureVoting
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureVotingKey))
                {
                    return false;
                }
                return (Boolean)Functionality[FeatureVotingKey];
            }
        }

        public static string FeatureQuestionAutoSwitchKey = "QuestionAutoSwitch";
        public Boolean FeatureQuestionAutoSwitch
        {
            get
            {
                if (!Functionality.ContainsKey(FeatureQuestionAutoSwitchKey))
                {
                    return false;
                }
                return (Boolean)Functionality[FeatureQuestionAutoSwitchKey];
            }
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Prints only the count of receivers, not their types.
            sb.AppendFormat("Receivers: {0}, Devices: {1}, Funcatinalisty: ", ConnectedReceivers.Count, NumberOfDevices);
            // Dictionary enumeration order is not guaranteed, so the order of the bracketed
            // entries may differ between runs.
            foreach (KeyValuePair<String, Object> pair in Functionality)
            {
                // Each value is printed through its own ToString, so a stored true appears as
                // "[Voting : True]" and a null value as an empty string after the colon.
                sb.AppendFormat("[{0} : {1}]", pair.Key, pair.Value);
            }
            return sb.ToString();
        }
    }
}
