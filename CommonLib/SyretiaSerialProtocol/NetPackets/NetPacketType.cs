namespace CommonLib.SyretiaSerialProtocol.NetPackets
{
    /// <summary>
    /// The byte after the Header that names the payload of a NetPacket. The codes were chosen
    /// here.
    /// </summary>
    public enum NetPacketType : byte
    {
        AnswerSingleQuestion = 0x01,
        HandUpPacket = 0x02,
        LoginPacket = 0x03,
        NetTestResult = 0x04
    }

    /// <summary>
    /// The low nibble of Header's type byte. The codes were chosen here.
    /// </summary>
    public enum NetFrameType : byte
    {
        Beacon = 0x00,
        Data = 0x01
    }
}
