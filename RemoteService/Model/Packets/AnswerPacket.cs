/*
 * Holds one remote's answer to a question: which remote sent it, when, the question index and the
 * chosen answer values. It is built either empty or from a received network packet whose payload
 * carries the answers as bytes, which are widened to ints. ToString gives a readable log line with
 * answers in hex, and AnswerToSimpleString gives a semicolon-separated one.
 */
using CommonLib.SyretiaSerialProtocol.NetPackets;
using System;
using System.Collections.Generic;

namespace RemoteService.Model.Packets
{
    public class AnswerPacket : RemotePacket, IRemotePacket
    {
        #region ISocketPacket Members
        public SocketPacketType SocketPacketType
        {
            get { return SocketPacketType.AnswerPacket; }
        }
        #endregion

        public RemotePacketType PacketType
        {
            get { return RemotePacketType.Answer; }
        }
        public List<int> Answers { get; set; }
        public string Index { get; set; }
        public int QuestionNumber { get; set; }

        /// <summary>
        /// Empty answer stamped with the current local time, a blank index and question 0.
        /// </summary>
        public AnswerPacket()
        {
            Timestamp = DateTime.Now;
            Answers = new List<int>();
            Index = "";
            QuestionNumber = 0;
        }

        /// <summary>
        /// Any packet type other than a single-question answer is rejected with ArgumentException
        /// before the payload cast. QuestionNumber is not set here and stays 0.
        /// </summary>
        public AnswerPacket(NetPacket packet)
        {
            if (packet.PacketType != NetPacketType.AnswerSingleQuestion)
            {
                throw new ArgumentException("Expected AnswerSQPacketV2 packet, got:" + packet.PacketType.ToString());
            }
            AnswerSQPacketV2 answer = (AnswerSQPacketV2)packet.Payload;
            RemoteNumber = packet.Header.Src.DeviceNo;
            RemoteSerialNumber = packet.Header.Src.Value;
            // Goes through the base setter, so a UTC packet time is stored as local time.
            Timestamp = answer.Time;
            Index = answer.Index;
            Answers = new List<int>();
            // Each byte becomes one int, so payload bytes 01 03 give Answers [1, 3].
            foreach(byte a in answer.Answers)
            {
                Answers.Add(a);
            }
        }

        public override string ToString()
        {
            return String.Format("RemoteID: {3}, RemoteSN: {4}, Index: {0}, Question: {5}, Time: {1}, AnswersHEX: {2}", Index, Timestamp.ToString("HH:mm:ss.fff"), CommonLib.ArrayUtils.ArrayToHexString(Answers.ToArray()), RemoteNumber, RemoteSerialNumber, QuestionNumber);
        }

        /// <summary>
        /// Alternates field names and values with semicolons and, unlike ToString, leaves out the
        /// serial number and index.
        /// </summary>
        public static string AnswerToSimpleString(AnswerPacket packet)
        {
            return String.Format("AnswerPacket;RemoteID;{2};Time;{0};Question;{3};Answers;{1}", packet.Timestamp.ToString("HH:mm:ss.fff"), CommonLib.ArrayUtils.ArrayToIntString(packet.Answers.ToArray(), ","), packet.RemoteNumber, packet.QuestionNumber);
        }
    }
}
