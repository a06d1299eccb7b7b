namespace RemoteService.Model
{
    /// <summary>
    /// Test mode of a ReceiverState. Answers is the panel's test mode, in which every key press is
    /// shown on the panel.
    /// </summary>
    public enum ReceiverTestMode
    {
        NoTest,
        Answers,
        TestSingleQuestion,
        LoginPeriod
    }
}
