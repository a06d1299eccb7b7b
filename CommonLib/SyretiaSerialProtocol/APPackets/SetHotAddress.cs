/*
 * Wraps an Address as a fixed four-byte payload, built either from an Address or from four bytes
 * read at the offset through EndianConverter, and written back by the Address's own ToByteArray.
 */
using CommonLib;
using CommonLib.SyretiaSerialProtocol.NetPackets;

namespace CommonLib.SyretiaSerialProtocol.APPackets
{
	public class SetHotAddress : PacketPayloadBase
	{
		private Address address;

		public override int Size
		{
			get { return 4; }
		}

		public SetHotAddress(Address address)
		{
			this.address = address;
		}


		public SetHotAddress(byte[] array, int offset)
		{
			ParseFromArray(array, offset);
		}

		public override void ParseFromArray(byte[] array, int offset)
		{
			address = new Address(EndianConverter.ToUInt32(array, offset, true));
		}

		public override string ToString()
		{
			return "New Address: " + address.ToString();
		}

		public override byte[] ToByteArray()
		{
			return address.ToByteArray();
		}
	}
}
