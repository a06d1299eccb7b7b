/*
 * Computes a table-driven 16-bit CRC over a byte array, a range of it or a range preceded by a
 * header byte, and returns it byte-swapped when bigEndian is set, either as a number or as bytes.
 */
using System;

namespace CommonLib.SyretiaSerialProtocol
{
	public class Crc16
	{
		const ushort polynomial = 0xA001;
		/// <summary>
		/// Filled once by the constructor; each entry is the remainder of one byte value processed
		/// bit by bit, for example table[1] works out to 0xC0C1.
		/// </summary>
		ushort[] table = new ushort[256];
		bool bigEndian;

		private ushort convertEndianness(ushort input)
		{
			if (bigEndian)
			{
				return EndianConverter.SwapUInt16(input);
			}
			return input;
		}

		public ushort ComputeChecksum(byte[] bytes)
		{
			ushort crc = 0;
			for (int i = 0; i < bytes.Length; ++i)
			{
				byte index = (byte) (crc ^ bytes[i]);
				// The CRC starts at 0, so for a one-byte input the result is just table[byte]
				// before any byte swap.
				crc = (ushort) ((crc >> 8) ^ table[index]);
			}
			return convertEndianness(crc);
		}
		public ushort ComputeChecksumWithOffset(byte[] bytes, int offset, int length)
		{
			ushort crc = 0;
			for (int i = offset; i < length; ++i)
			{
				byte index = (byte)(crc ^ bytes[i]);
				crc = (ushort)((crc >> 8) ^ table[index]);
			}
			return convertEndianness(crc);
		}

		public ushort ComputeChecksumWithOffsetAndHeader(byte header, byte[] bytes, int offset, int length)
		{

			ushort crc = 0;

			// The header byte goes through the same step first, giving the same CRC as if it were
			// the first byte of the data.
			byte index = (byte)(crc ^ header);
			crc = (ushort)((crc >> 8) ^ table[index]);
			
			for (int i = offset; i < length; ++i)
			{
				index = (byte)(crc ^ bytes[i]);
				crc = (ushort)((crc >> 8) ^ table[index]);
			}
			return convertEndianness(crc);
		}

		public byte[] ComputeChecksumBytesWithOffset(byte[] bytes, int offset, int length)
		{
			ushort checksum = ComputeChecksumWithOffset(bytes, offset, length);
			// BitConverter.GetBytes uses the machine's byte order, which applies on top of any
			// swap made for bigEndian.
			return BitConverter.GetBytes(checksum);
		}

		public byte[] ComputeChecksumBytesWithOffsetAndHeader(byte header, byte[] bytes, int offset, int length)
		{
			ushort checksum = ComputeChecksumWithOffsetAndHeader(header, bytes, offset, length);
			return BitConverter.GetBytes(checksum);
		}

		public byte[] ComputeChecksumBytes(byte[] bytes)
		{
			ushort checksum = ComputeChecksum(bytes);
			return BitConverter.GetBytes(checksum);
		}

		public Crc16(bool bigEndian)
		{
			this.bigEndian = bigEndian;
			for (ushort i = 0; i < table.Length; i++)
			{
				ushort value = 0;
				ushort temp = i;
				for (byte j = 0; j < 8; ++j)
				{
					if (((value ^ temp) & 0x0001) != 0)
					{
						value = (ushort)((value >> 1) ^ polynomial);
					}
					else
					{
						value >>= 1;
					}
					temp >>= 1;
				}
				table[i] = value;
			}
		}
	}
}
