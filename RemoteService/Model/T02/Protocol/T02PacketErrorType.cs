namespace RemoteService.Model.T02.Protocol
{
    /// <summary>
    /// Describes packet errors that can be detected in T02 protocol engine.
    /// </summary>
    public enum T02PacketErrorType
    {
        /// <summary>
        /// Same order as T01PacketErrorType up to WrongPacketLength, but T02 has no remote number
        /// or data errors.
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
        WrongPacketLength
    }
}
