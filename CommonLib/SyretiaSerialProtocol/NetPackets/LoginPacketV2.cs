/*
 * Converts a login record to and from a 49-byte payload: a validity byte, a code page byte, a
 * 46-byte block of NUL-terminated text fields and a battery byte. The code page picks the text
 * encoding in both directions, so it is read before the text when parsing and must be set before
 * ToByteArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommonLib.SyretiaSerialProtocol.NetPackets
{
	public class LoginPacketV2 : PacketPayloadBase
	{
		public const int LoginDataSize = 46;
		
		private bool valid;
		private byte codePage;
		public override int Size
		{
			get { return 49; }
		}
		public LoginPacketV2()
		{
			Index = string.Empty;
			Surname1 = string.Empty;
			Forname1 = string.Empty;
			Surname2 = string.Empty;
			Forname2 = string.Empty;
		}
		public override String ToString()
		{
			string format = @"Index:""{0}"", Name1:""{1}"", Surname1:""{2}"", Name2:""{3}"", Surname:""{4}"", Codepage:""{5}"", Valid:""{6}"", BatteryState:""{7}""";
			return string.Format(format,Index,Forname1 ,Surname1, Forname2, Surname2, CodePage, Valid, BatteryState);
		}

		public override void ParseFromArray(byte[] array, int offset)
		{
			// Both 49 and 48 remaining bytes are accepted; the shorter form has no battery byte,
			// which then reads as 0, and any other length throws ArgumentException.
			if ((array.Length - offset != Size) && (array.Length - offset != Size - 1))
			{
				throw new ArgumentException("Login Packet has wrong size");
			}
			// Only the value 1 counts as valid; any other byte, including 2, gives false.
			Valid = array[offset] == 1;
			CodePage = array[offset + 1];
			string str = DataToString(array, offset + 2);
			
			// Names that fill the field leave fewer than five parts; the padding makes the missing ones empty.
			string[] splittedstr = (str + new string('\0', 4)).Split('\0');

			Index = splittedstr[0];
			Forname1 = splittedstr[1];
			// Parts come in wire order Index, Forname1, Surname1, Surname2, Forname2, the same
			// order StringToData writes them.
			Forname2 = splittedstr[4];
			Surname1 = splittedstr[2];
			Surname2 = splittedstr[3];
			if (array.Length - offset == Size)
			{
				BatteryState = array[offset + Size - 1];
			}
			else
			{
				BatteryState = 0;
			}
		}

		/// <summary>
		/// Code pages 0, 1 and 2 select encodings 1250, 1251 and 1257; any other value falls back
		/// to ASCII.
		/// </summary>
		private Encoding getEncoding()
		{
			Encoding chosenEncoding = Encoding.ASCII;
			switch (CodePage)
			{
				case 0:
					chosenEncoding = Encoding.GetEncoding(1250);
					break;
				case 1:
					chosenEncoding = Encoding.GetEncoding(1251);
					break;
				case 2:
					chosenEncoding = Encoding.GetEncoding(1257);
					break;
			}
			return chosenEncoding;
		}

		public bool Valid
		{
			get { return valid; }
			set { valid = value; }
		}
		public byte CodePage
		{
			get { return codePage; }
			set { codePage = value; }
		}

		public string Index { get; set; }
		public string Forname1 { get; set; }
		public string Surname1 { get; set; }

		public string Forname2 { get; set; }
		public string Surname2 { get; set; }
		public byte BatteryState { get; set; }

		private static char AlvenexEncodeChar1250(byte value)
		{
			switch (value)
			{
				case 0xa5:
					{
						return 'Ą';
					}
				case 0xb9:
					{
						return 'ą';
					}
				case 0xc6:
					{
						return 'Ć';
					}
				case 0xe6:
					{
						return 'ć';
					}
				case 0xca:
					{
						return 'Ę';
					}
				case 0xea:
					{
						return 'ę';
					}
				case 0xa3:
					{
						return 'Ł';
					}
				case 0xb3:
					{
						return 'ł';
					}
				case 0xd1:
					{
						return 'Ń';
					}
				case 0xf1:
					{
						return 'ń';
					}
				case 0xd3:
					{
						return 'Ó';
					}
				case 0xf3:
					{
						return 'ó';
					}
				case 0x8c:
					{
						return 'Ś';
					}
				case 0x9c:
					{
						return 'ś';
					}
				case 0x8f:
					{
						return 'Ź';
					}
				case 0x9f:
					{
						return 'ź';
					}
				case 0xaf:
					{
						return 'Ż';
					}
				case 0xbf:
					{
						return 'ż';
					}
			}

			// Any byte not listed in the cases above becomes a space.
			return ' ';
		}

		public static string AlvenexStringEncoding(byte[] array, int offset, int CodePage)
		{
			string result = "";
			// Bytes below 127 become their ASCII characters; other bytes, 127 included, are
			// translated only for code page 0 and are dropped for any other code page.
			for (int i = offset; i < array.Length; i++)
			{
				if (array[i] < 127)
				{
					result += Encoding.ASCII.GetString(array, i, 1);
				}
				else
				{
					switch (CodePage)
					{
						case 0:
							result += AlvenexEncodeChar1250(array[i]);
							break;
					}
				}
			}
			return result;
		}

		private string DataToString(byte[] array, int offset)
		{
			string text;
			try
			{
				text = getEncoding().GetString(array, offset, LoginDataSize);
			}
			catch (PlatformNotSupportedException)
				// mono exception
			{
				text = AlvenexStringEncoding(array,offset,0);
			}
			return text;
		}

		private void trailStrings()
		{
			// Caps are in characters: at their limits the five fields plus five NUL terminators
			// reach 79 bytes with a one-byte-per-character encoding, more than the 46-byte block,
			// so StringToData can still cut later fields.
			if (Index.Length > 12)
			{
				Index = Index.Substring(0, 12);
			}
			if (Forname1.Length > 11)
			{
				Forname1 = Forname1.Substring(0, 11);
			}
			if (Forname2.Length > 11)
			{
				Forname2 = Forname2.Substring(0, 11);
			}

			if (Surname1.Length > 20)
			{
				Surname1 = Surname1.Substring(0, 20);
			}
			if (Surname2.Length > 20)
			{
				Surname2 = Surname2.Substring(0, 20);
			}
		}

		private void addStringToByteList(ref List<byte> list, string data)
		{
			Encoding chosenEncoding;
			try
			{
				chosenEncoding = getEncoding();
			}
			catch (PlatformNotSupportedException)
			{
				chosenEncoding = Encoding.ASCII;
			}

			list.AddRange(chosenEncoding.GetBytes(data));
			list.Add(0x00);
		}

		private byte[] StringToData()
		{
			// Shortening writes back to the public properties, so after serializing the object
			// holds the cut values.
			trailStrings();

			List<byte> list = new List<byte>();

			addStringToByteList(ref list, Index);
			addStringToByteList(ref list, Forname1);
			addStringToByteList(ref list, Surname1);
			addStringToByteList(ref list, Surname2);
			addStringToByteList(ref list, Forname2);


			// Unused bytes stay 0 from array creation, so short fields leave trailing NULs that
			// parsing splits into extra empty parts.
			byte[] returnArray = new byte[LoginDataSize];

			// When the list is longer than 46 bytes the copy stops at 46 and the final byte is
			// then overwritten with 0, so 79 bytes end up as their first 45 plus a terminator.
			int minSize = Math.Min(list.Count, LoginDataSize);

			for (int i = 0; i < minSize; i++)
			{
				returnArray[i] = list[i];
			}

			//last byte should always be 0x00
			returnArray[LoginDataSize - 1] = 0x00;
			
			return returnArray;
		}

		public override byte[] ToByteArray()
		{
			List<byte> list = new List<byte>();
			// The layout mirrors ParseFromArray: flag, code page, 46-byte text block and battery
			// byte, always 49 bytes.
			list.Add(Valid ? (byte)0x01 : (byte)0x00);
			list.Add(codePage);
			list.AddRange(StringToData());
			list.Add(BatteryState);
			return list.ToArray();
		}
	}
}
