namespace CommonLib.SyretiaSerialProtocol.APPackets
{
    /// <summary>
    /// Byte 0 of CommonStateV2. The codes were chosen here.
    /// </summary>
    public enum CommonStateTestType : byte
    {
        NoTest = 0,
        LoginPeriod = 1,
        SingleQuestionTest = 2,
        SelfPasteTest = 3
    }

    /// <summary>
    /// Byte 5 of CommonStateV2. The codes were chosen here.
    /// </summary>
    public enum CommonStateAnswerType : byte
    {
        AbcSingle = 0,
        AbcMulti = 1,
        Numeric = 2
    }
}
