namespace CommonLib.SyretiaSerialProtocol
{
    /// <summary>
    /// The command byte of an APPacket. The codes were chosen here; a request and its answer
    /// share one code.
    /// </summary>
    public enum APPacketType : byte
    {
        NetworkPacket = 0x01,
        SoftwareVersion = 0x02,
        NetworkAddress = 0x03,
        CommonState = 0x04,
        SetMaxRemoteNumber = 0x05,
        SetTimestampRecord = 0x06,
        SCInsertedIndication = 0x07,
        SCRemovedIndication = 0x08,
        SCPresenceInfo = 0x09,
        ResetIndication = 0x0A
    }
}
