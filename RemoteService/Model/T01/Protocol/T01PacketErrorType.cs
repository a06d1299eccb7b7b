namespace RemoteService.Model.T01.Protocol
{
    /// <summary>
    /// Describes packet errors that can be detected in T01 protocol engine.
    /// </summary>
    public enum T01PacketErrorType
    {
        /// <summary>
        /// NoError is first, so it is the default value of an unset field of this type.
        /// </summary>
        NoError,

        // Packet is bad in general
        CrcError,
        IncompletePacket,
        DoubleStartByte,
        UnknownPacket,
        PacketTooLong,

        // All attributes of packets 
        // are invalid/incompatible with each other
        WrongPacketLength,
        WrongRemoteNumber,
        WrongRemoteData
    }
}
