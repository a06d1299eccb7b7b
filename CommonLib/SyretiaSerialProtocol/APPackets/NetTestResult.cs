/*
 * Carries a six-byte network test result, an error code, a packet count and four LQI values, read
 * from and written to the same byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonLib.SyretiaSerialProtocol.APPackets
{
	class NetTestResult : PacketPayloadBase
	{
		public byte Errorcode { get; private set; }

		public byte Numbertransmittedpackets { get; private set; }
		public byte averageTransmittedLQI { get; private set; }

		public byte averageReceivedLQI { get; private set; }
		public byte lowestTransmittedLQI { get; private set; }
		public byte lowestReceivedLQI { get; private set; }
		 
		public override int Size
		{
			get { return 6; }
		}

		public NetTestResult()
		{}

		public NetTestResult(byte[] array, int offset)
		{
			ParseFromArray(array,offset);
		}

		public override string ToString()
		{
			return string.Format("Net Test Result, Error Code: {0}, Number of transmitted packets {1}, averageTransmittedLQI {2}, averageReceivedLQI {3}, lowestTransmittedLQI {4}, lowestReceivedLQI {5} ", Errorcode, Numbertransmittedpackets, averageTransmittedLQI, averageReceivedLQI, lowestTransmittedLQI, lowestReceivedLQI);
		}

		public override byte[] ToByteArray()
		{

			// Bytes are written in the order ParseFromArray reads them, so parsing this output
			// gives back equal values.
			return new List<byte> {Errorcode, Numbertransmittedpackets, averageTransmittedLQI, averageReceivedLQI,  lowestTransmittedLQI, lowestReceivedLQI}.ToArray();
		}
		public override void ParseFromArray(byte[] array, int offset)
		{
			// The payload must run exactly to the end of the array: with a 10-byte array only
			// offset 4 passes, and any other remaining length throws ArgumentException before a
			// field is changed.
			if (array.Length-offset != Size)
			{
				throw new ArgumentException();
			}
			Errorcode = array[offset];
			Numbertransmittedpackets =array[offset+1 ];
			averageTransmittedLQI = array[offset + 2];
			averageReceivedLQI = array[offset + 3];
			lowestTransmittedLQI = array[offset + 4];
			lowestReceivedLQI = array[offset + 5];
		}
	}
}
