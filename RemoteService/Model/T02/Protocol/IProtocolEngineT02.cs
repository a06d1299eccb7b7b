/*
 * Declares a T02 protocol engine contract. Callers send two-byte commands with SendCommand over
 * the exposed communication port. Incoming traffic is reported through answer,
 * connection-response, programming-confirmation and error events.
 */
using CommonLib.SyretiaSerialProtocol;

namespace RemoteService.Model.T02.Protocol
{
    /// <summary>
    /// Each answer names the remote, the question number and the answer byte, rather than one
    /// packed data value.
    /// </summary>
    public delegate void T02AnswerHandler(int remoteID, byte questionNumber, byte answer);
    public delegate void T02ConnectionResponseHandler();
    public delegate void T02ProgrammingConfirmationHander(int id);
    public delegate void T02ErrorPacketReceivedHandler(byte[] array, int size, T02PacketErrorType errorType);
    public delegate void SendCommandIndicationHandler(byte b0, byte b1);

    public interface IProtocolEngineT02
    {
        event T02AnswerHandler AnswerReceived;
        event T02ConnectionResponseHandler ConnectionResponseReceived;
        event T02ErrorPacketReceivedHandler ErrorReceived;
        event T02ProgrammingConfirmationHander ProgrammingConfirmation;


        void SendCommand(byte b0, byte b1);

        ICommunicationPort Port { get; }

    }
}
