using System;
using System.Collections.Generic;
using System.Text;

namespace CommonLib.SyretiaSerialProtocol.NetPackets
{
    /// <summary>
    /// Represents response packet to question message
    /// </summary>
    public class AnswerSQPacketV2 : PacketPayloadBase
    {
        //Max Index string size
        const int indexSize = 8;
        //Max received time size
        const int timeSize = 4;
        //Answer quantity
        const int maxAnswers = 10;

        /// <summary>
        /// Collection of answers
        /// </summary>
        public List<byte> Answers { get; private set; }

        /// <summary>
        /// Time of the answer
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// Index of the packet
        /// </summary>
        public string Index { get; private set; }
        

        /// <summary>
        /// Constructor
        /// </summary>
        public AnswerSQPacketV2()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="answers">Collection of answers</param>
        /// <param name="index">Index of the packet</param>
        /// <param name="time">Time of the answer</param>
        public AnswerSQPacketV2(List<byte> answers, string index, DateTime time)
        {
            if (answers.Count > maxAnswers)
                throw new ArgumentException("To many answers");
            Answers = answers;

            if (index.Length > indexSize)
                throw new ArgumentException("To long index");
            Index = index;

            Time = time;
        }

        /// <summary>
        /// Constructor, creates new instance parsed from array
        /// </summary>
        /// <param name="array">array containing packet representation</param>
        /// <param name="offset">The beginning of the packet in the <paramref name="array"/></param>
        public AnswerSQPacketV2(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        /// <summary>
        /// Payload size in Bytes (10 answers, index size and received time size)
        /// </summary>
        public override int Size
        {
            // 23 = 8 index + 4 time + 1 count + 10 answers.
            get {return 23;}
        }

        /// <summary>
        /// String representation
        /// </summary>
        /// <returns>string description of the packet</returns>
        public override string ToString()
        {
            return String.Format("Index: {0}, Time: {1}, AnswersHEX: {2}", Index, Time.ToString("HH:mm:ss.fff"), ArrayUtils.ArrayToHexString(Answers.ToArray()));
        }

        /// <summary>
        /// Parses instance from byte array
        /// </summary>
        /// <param name="array">byte array contain representation of the packet</param>
        /// <param name="offset">Offset in array, where the representation of the packet beggins</param>
        public override void ParseFromArray(byte[] array, int offset)
        {
            // Also accepts 30 trailing bytes after the 23, which are ignored.
            if ((array.Length - offset) != this.Size && ( array.Length - offset ) != (this.Size + 30))
                throw new ArgumentException("Wrong AnswerPacket length");
            int timeOffset = offset + indexSize;
            int countOffset = timeOffset + timeSize;
            int answerOffset = countOffset + 1;
                
            // The index is 8 ASCII bytes padded with NUL; text after the first NUL is dropped.
            Index = Encoding.ASCII.GetString(array, offset, indexSize).Split('\0')[0];
            Answers = new List<byte>();
            int answerCount = array[countOffset];
            // The count byte is checked against 10, so reading the answers stays inside the 23
            // bytes.
            if (answerCount > maxAnswers)
                throw new Exception("Counter has inproper value");
            for (int i = answerOffset; i < (answerOffset + answerCount); ++i)
            {
                Answers.Add(array[i]);
            }
            // Only the time of day is on the wire, so today's local date is used. Out-of-range
            // time bytes make the DateTime constructor throw.
            DateTime now = DateTime.Now;
            Time = new DateTime(
                now.Year, 
                now.Month, 
                now.Day,
                array[timeOffset], 
                array[timeOffset + 1], 
                array[timeOffset + 2],
                array[timeOffset + 3] * 10, 
                DateTimeKind.Local);
        }

        /// <summary>
        /// Serialize the object
        /// </summary>
        /// <returns>Return payload as byte array</returns>
        public override byte[] ToByteArray()
        {
            List<byte> bytes = new List<byte>();
            byte[] indexBytes = Encoding.ASCII.GetBytes(Index);
            for (int i =0;i<indexBytes.Length;++i)
            {
                bytes.Add(indexBytes[i]);
            }
            for (int i = indexBytes.Length; i < indexSize; i++)
            {
                bytes.Add(0);
            }
            bytes.AddRange(timeToByteArray(Time));
            // This check runs after the index and time are added, so a failure wastes the work but
            // nothing is returned.
            if (Answers.Count > maxAnswers)
                throw new Exception("there is to many answers added to this packet");
            bytes.Add((byte)Answers.Count);
            foreach(byte answer in Answers)
            {
                bytes.Add(answer);
            }
            // Answers are padded with zeros to 10 slots so the length stays 23; an index longer
            // than 8 makes the length check throw.
            for (int i = Answers.Count; i < maxAnswers; i++)
            {
                bytes.Add(0);
            }
            if (bytes.Count != this.Size)
                throw new Exception("error during getting array");
            return bytes.ToArray();
        }

        private byte[] timeToByteArray(DateTime d) 
        {
            return new byte[] {(byte)d.Hour, 
                                (byte)d.Minute, 
                                (byte)d.Second,
                                (byte)( d.Millisecond / 10) };
        }
        /// <summary>
        /// Compares time of the packet
        /// </summary>
        /// <param name="t">time to compare to</param>
        /// <returns>true if time is the same</returns>
        public bool CompareTime(DateTime t)
        {
            // we do not compare date, becouse middleware does not know the correct time
            // for new receivers this time will be always different :(
            if (Time.Hour != t.Hour) return false;
            if (Time.Minute != t.Minute) return false;
            if (Time.Second != t.Second) return false;
            // Matching is to the 10 ms step the wire can carry.
            if ((Time.Millisecond / 10) != (t.Millisecond / 10)) return false;
            return true;
        }
    }
}
