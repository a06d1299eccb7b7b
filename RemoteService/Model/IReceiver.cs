/*
 * The contract for one attached receiver. It raises packets from remotes, reports its port and
 * identity, and takes the device count and test state. It is disposable, so the owner disposes it
 * when done.
 */
using System;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;

namespace RemoteService.Model
{
    /// <summary>
    /// Called once for each packet a remote sends through the receiver.
    /// </summary>
    public delegate void RemotePacketReceivedHandler(IRemotePacket packet);

    public interface IReceiver : IDisposable
    {
        event RemotePacketReceivedHandler RemotePacketReceived;

        /// <summary>
        /// Raised when the receiver's port, serial number or software version may have changed.
        /// </summary>
        event EventHandler StateChanged;

        ReceiverConfigItem Config { get; }

        string GetPortName();

        ReceiverType GetReceiverType();

        string GetSoftwareVersion();

        string GetSerialNumber();

        void SetPrefix(bool usePrefix, int prefix);

        void SetNumberOfDevices(int max);

        void StartTest(ReceiverState state);

        ReceiverState GetLastState();
    }
}
