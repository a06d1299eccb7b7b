/*
 * Carries one 16-bit maximum remote count as a two-byte payload, converting it to and from bytes
 * with EndianConverter using the same byte-order flag in both directions so a written value reads
 * back unchanged.
 */
namespace CommonLib.SyretiaSerialProtocol.APPackets
{
    public class MaxRemotePacket : PacketPayloadBase
    {
        public override int Size
        {
            get { return 2; }
        }

        public ushort MaxRemote { get; set; }
        
        public MaxRemotePacket(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        public MaxRemotePacket(ushort maxRemote)
        {
            MaxRemote = maxRemote;
        }

        /// <summary>
        /// Leaves MaxRemote at zero until ParseFromArray or the setter assigns it.
        /// </summary>
        public MaxRemotePacket()
        {
        }

        public override string ToString()
        {
            return "MaxRemote: " + MaxRemote;
        }

        #region IPacketPayload Members

        public override byte[] ToByteArray()
        {
            return EndianConverter.ToByteArray(MaxRemote, false);
        }

        public override void ParseFromArray(byte[] array, int offset)
        {
            MaxRemote = EndianConverter.ToUInt16(array, offset, false);
        }

        #endregion
    }
}
