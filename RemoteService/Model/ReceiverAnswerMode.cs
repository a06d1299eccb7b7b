namespace RemoteService.Model
{
    /// <summary>
    /// Answers as letters (A, B, C...) or as numbers.
    /// </summary>
    public enum ReceiverAnswerMode
    {
        Abc,
        Numeric
    }
}
