using System;
using System.Collections.Generic;

namespace CommonLib.SyretiaSerialProtocol.APPackets
{
    /// <summary>
    /// Represents software version of the device
    /// </summary>
    public class SoftwareVersion : PacketPayloadBase
    {
        /// <summary>
        /// Payload size in Bytes
        /// </summary>
        public override int Size
        {
            get 
            {
                return 4;
            }
        }

        /// <summary>
        /// Software SVN revision number
        /// </summary>
        public UInt16 SvnRevision { get; private set; }

        /// <summary>
        /// Software release number
        /// </summary>
        public UInt16 SoftwareRelease { get; private set; }

        public SoftwareVersion()
        {
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="svnRevision">Software SVN revision number</param>
        /// <param name="softwareRelease">Software release number</param>
        public SoftwareVersion(UInt16 svnRevision, UInt16 softwareRelease)
        {
            SvnRevision = svnRevision;
            SoftwareRelease = softwareRelease;
        }

        /// <summary>
        /// Constructor, creates new instance parsed from array
        /// </summary>
        /// <param name="array">array containing packet representation</param>
        /// <param name="offset">The beginning of the packet in the <paramref name="array"/></param>
        public SoftwareVersion(byte[] array, int offset)
        {
            ParseFromArray(array, offset);
        }

        /// <summary>
        /// String representation
        /// </summary>
        /// <returns>string description of the packet</returns>
        public override string ToString()
        {
            return String.Format("Software Version Packet, SVN: {0}, Release: {1}", SvnRevision, SoftwareRelease);
        }

        /// <summary>
        /// Represents instance as byte array
        /// </summary>
        /// <returns>Instance mapped into byte array</returns>
        public override byte[] ToByteArray()
        {
            List<byte> bytes = new List<byte>();
            // Release comes before revision on the wire, the reverse of the constructor's order;
            // the true flag is passed the same way when parsing.
            bytes.AddRange(EndianConverter.ToByteArray(SoftwareRelease, true));
            bytes.AddRange(EndianConverter.ToByteArray(SvnRevision, true));
            return bytes.ToArray();
        }

        /// <summary>
        /// Parses instance from byte array
        /// </summary>
        /// <param name="array">byte array contain representation of the packet</param>
        /// <param name="offset">Offset in array, where the representation of the packet beggins</param>
        public override void ParseFromArray(byte[] array, int offset)
        {
            // The payload must run exactly to the end of the array: 4 bytes after offset, no more
            // and no less.
            if((array.Length - offset )!= this.Size)
                throw new ArgumentException();
            SoftwareRelease = EndianConverter.ToUInt16(array, offset, true);
            SvnRevision = EndianConverter.ToUInt16(array, offset + 2, true);
        }
    }

    /// <summary>
    /// Zero-length payload for packets that carry no data; parsing accepts any input and reads
    /// nothing.
    /// </summary>
    public class EmptyPayload : PacketPayloadBase
    {
        /// <summary>
        /// Payload size in Bytes
        /// </summary>
        public override int Size
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Represents instance as byte array
        /// </summary>
        /// <returns>Instance mapped into byte array</returns>
        public override byte[] ToByteArray()
        {
            return new byte[] { };
        }
            /// <summary>
        /// Parses instance from byte array
        /// </summary>
        /// <param name="array">byte array contain representation of the packet</param>
        /// <param name="offset">Offset in array, where the representation of the packet beggins</param>
        public override void ParseFromArray(byte[] array, int offset)
        {
            ;
        }



    }
}
