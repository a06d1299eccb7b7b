/*
 * Stands in for the T02 protocol engine: it owns a mocked serial port and lets callers raise
 * engine events by hand instead of receiving real packets.
 */
using CommonLib.SyretiaSerialProtocol;
using RemoteService.Model.T02.Protocol;

namespace RemoteService.Model.Mockery
{
	public class MockedProtocolEngineT02 : IProtocolEngineT02
	{
		public ICommunicationPort Port { get; private set; }

        public event T02AnswerHandler AnswerReceived;

        public event T02ConnectionResponseHandler ConnectionResponseReceived;

        public event T02ErrorPacketReceivedHandler ErrorReceived;

        public event SendCommandIndicationHandler SendCommandIndication;

        public event T02ProgrammingConfirmationHander ProgrammingConfirmation;

        /// <summary>
        /// Each Fake method raises its event only when there are subscribers; with no handlers the
        /// call does nothing.
        /// </summary>
        public void FakeAnswerReceived(int remoteID, byte questionNumber, byte answer)
        {
            if (AnswerReceived != null)
            {
                AnswerReceived(remoteID, questionNumber, answer);
            }
        }

        public void FakeConnectionResponseReceived()
        {
            if (ConnectionResponseReceived != null)
            {
                ConnectionResponseReceived();
            }
        }

        private void OnProgrammingConfirmation(int id)
        {
            if (this.ProgrammingConfirmation != null)
            {
                this.ProgrammingConfirmation(id);
            }
        }

        private void OnErrorReceived()
        {
            if (this.ErrorReceived != null)
            {
                this.ErrorReceived(null, 0, T02PacketErrorType.CrcError);
            }
        }

		/// <summary>
		/// The port is created once here and exposed through Port, which has a private setter.
		/// </summary>
		public MockedProtocolEngineT02 ()
		{
			Port = new MockedSerialPort ();
		}

        /// <summary>
        /// Nothing is written to Port; the two command bytes are only reported through
        /// SendCommandIndication, so tests can observe what would have been sent.
        /// </summary>
        public void SendCommand(byte b0, byte b1)
        {
            if (this.SendCommandIndication != null)
            {
                this.SendCommandIndication(b0, b1);
            }
        }
    }
}
