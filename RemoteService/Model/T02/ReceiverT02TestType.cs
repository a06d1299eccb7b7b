namespace RemoteService.Model.T02
{
    /// <summary>
    /// T02 receiver's tests types used during in data communication protocol.
    /// </summary>
    /// <remarks>
    /// This property is for T02 only. In Overall Remote System (ORS) the 
    /// test type can be single or multchoice only. And test type is defined
    /// in database, not in T02 receiver.
    /// </remarks>
    enum ReceiverT02TestType : byte
    {
        AbcSingle = 0,
        AbcMulti = 1,
        Numeric_0_100 = 2
    }
}
