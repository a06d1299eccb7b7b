/*
 * Wraps a serial port as a communication port. Incoming bytes are read in the DataReceived event
 * and pushed to the Handler callback, and outgoing writes are serialized by a lock.
 * CreateAndTryConnect retries opening at 100 ms intervals until a timeout. Handler should be
 * assigned before data arrives, because bytes received while it is null are not read here.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using log4net;

namespace CommonLib.SyretiaSerialProtocol
{
    public class SerialClass : ICommunicationPort, IDisposable
    {
        private static ILog log = LogManager.GetLogger(typeof (SerialClass));
        private FixedSerialPort serialPort;
        /// <summary>
        /// Held for the whole of each write so that concurrent SendData calls cannot interleave
        /// their bytes on the line.
        /// </summary>
        private object lockSendingObject = new object();
        

        public SerialClass()
        {
            serialPort = new FixedSerialPort(); 
            serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);
            serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(serialPort_ErrorReceived);
            // A write that stalls beyond 5000 ms fails rather than holding the sending lock
            // without end.
            serialPort.WriteTimeout = 5000;
        }

        void serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            log.ErrorFormat("error received from com port: {0}, {1}", e.ToString(), e.EventType);
        }

        void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (Handler != null)
            {
                try
                {
                    // A fresh buffer is sized to what is pending at this moment, so each event
                    // delivers at most one snapshot of the input.
                    var bufSize = serialPort.BytesToRead;
                    var buffer = new byte[bufSize];
                    // Read may return fewer bytes than requested, so the returned count, not the
                    // array length, goes to the handler.
                    bufSize = serialPort.Read(buffer, 0, bufSize);

                    Handler(buffer, bufSize);
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by the handler itself are also caught and logged here.
                    log.Fatal("Error when receiving the data", ex);
                }
            }
        }

        #region ICommunicationPort Members

        public DataReceivedHandler Handler { get; set; }

        public void SendData(byte[] array, int size)
        {
            lock (lockSendingObject)
            {
                log.Debug("Sending data");
                serialPort.Write(array, 0, size);
                log.Debug("Sending finished");
            }
        }

        public bool IsConnected
        {
            get { return serialPort.IsOpen; }
        }

        public void Disconnet()
        {
            serialPort.Close();
        }

        public void Connect(string portName, int baudrate, bool rtsHandshake)
        {
            // Handshake, name and baud rate are set before Open so the port opens with them.
            if (rtsHandshake)
                serialPort.Handshake = Handshake.RequestToSend;
            else
                serialPort.Handshake = Handshake.None;

            serialPort.PortName = portName;
            serialPort.BaudRate = baudrate;
            serialPort.Open();

            if (!serialPort.IsOpen)
            {
                throw new Exception("Cannot open COM port");
            }
        }

        public string PortName
        {
            get {
                return serialPort.PortName;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            serialPort.Dispose();
        }

        #endregion

        /// <summary>
        /// Example: with timeout 350, attempts run at tryCount 0 to 4, and the failure at tryCount
        /// 4 (400 &gt;= 350) is rethrown, giving five attempts. With timeout 0, the first failure
        /// is rethrown at once.
        /// </summary>
        public static SerialClass CreateAndTryConnect(string portName, int baudrate, bool handshake, int timeout)
        {
            var tryCount = 0;
            var serialClass = new SerialClass();
            while (true)
            {
                try
                {
                    serialClass.Connect(portName, baudrate, handshake);
                    return serialClass;
                }
                catch (Exception ex)
                {
                    if (tryCount * 100 >= timeout)
                    {
                        throw ex;
                    }
                }
                Thread.Sleep(100);
                ++tryCount;
            }
        }
        ~SerialClass()
        {
            Dispose();
        }
    }
}
