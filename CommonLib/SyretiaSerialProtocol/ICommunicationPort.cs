namespace CommonLib.SyretiaSerialProtocol
{
    public delegate void DataReceivedHandler(byte[] array, int size);

    /// <summary>
    /// A byte stream to a receiver: a serial port, or a mocked port in tests.
    /// </summary>
    public interface ICommunicationPort
    {
        DataReceivedHandler Handler { get; set; }

        void SendData(byte[] array, int size);

        bool IsConnected { get; }

        string PortName { get; }
    }
}
