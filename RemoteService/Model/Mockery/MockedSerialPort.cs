/*
 * Stands in for a serial port in tests. FakeDataReceived pushes bytes straight into whatever
 * delegate was assigned to Handler, as if the device had sent them. SendData only raises
 * DataSentIndication. The port reports itself connected under a fixed name, and Dispose releases
 * nothing.
 */
using System;
using System.IO.Ports;
using CommonLib.SyretiaSerialProtocol;

namespace RemoteService.Model.Mockery
{
    public class MockedSerialPort : ICommunicationPort, IDisposable
    {
        public byte[] LastSentArray;
        public int LastSentArraySize;

        /// <summary>
        /// Handler must be assigned first, because the call goes straight to the delegate.
        /// </summary>
        public void FakeDataReceived(Byte[] array, int size)
        {
            Handler(array, size);
        }

        #region ICommunicationPort Members

        public event CommonLib.SyretiaSerialProtocol.DataReceivedHandler DataSentIndication;

        /// <summary>
        /// Outgoing bytes are only passed to DataSentIndication subscribers; with none subscribed
        /// they are dropped.
        /// </summary>
        public void SendData(Byte[] array, int size)
        {
            if (this.DataSentIndication != null)
            {
                DataSentIndication(array, size);
            }
        }

        public CommonLib.SyretiaSerialProtocol.DataReceivedHandler Handler { get; set; }
        

        #endregion

        #region ICommunicationPort Members

        public bool IsConnected
        {
            get { return true; }
        }

        public string PortName
        {
            get { return "MockedPort"; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion
    }
}
