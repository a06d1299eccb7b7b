using System;


namespace CommonLib.SyretiaSerialProtocol
{
    /// <summary>
    /// Base class for packet payloads
    /// </summary>
    public abstract class PacketPayloadBase : IPacketPayload
    {
        /// <summary>
        /// Size of payload in bytes
        /// </summary>
        public virtual int Size {get { throw new NotImplementedException(); }}

        /// <summary>
        /// Serialize the object
        /// </summary>
        /// <returns>Return payload as byte array</returns>
        public virtual byte[] ToByteArray()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Serialize the object to array and convert it to the ascii string
        /// </summary>
        /// <returns></returns>
        public string ToArrayString()
        {
            // Depends on the subclass overriding ToByteArray; otherwise this throws
            // NotImplementedException.
            return ArrayUtils.ArrayToHexString(this.ToByteArray(), "  ");
        }

        /// <summary>
        /// Deserializes the object
        /// </summary>
        /// <param name="array">byte array to deserialize from</param>
        public void ParseFromArray(byte[] array)
        {
            // Offset 0 means the whole array must hold only this payload for subclasses that check
            // the length exactly.
            ParseFromArray(array, 0);
        }

        /// <summary>
        /// Deserializes the object
        /// </summary>
        /// <param name="array">byte array to deserialize from</param>
        /// <param name="offset">Offset in array.</param>
        public virtual void ParseFromArray(byte[] array, int offset)
        {
            // Subclasses override this to read their fields starting at offset.
            throw new NotImplementedException();
        }
    }
}
