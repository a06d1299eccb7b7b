/*
 * Builds the service's main objects: the receiver finder, a socket server on a given port, and
 * receivers. A receiver is bound to its stored configuration and to a serial port opened with
 * settings that depend on its type.
 */
using RemoteService.Model.Server;

using RemoteService.Model.Config;
using CommonLib.SyretiaSerialProtocol;
using RemoteService.Model.T01;
using RemoteService.Model.T02;
using RemoteService.Model.T03;
using System.Linq;

namespace RemoteService.Model
{
    public static class ClassFactory
    {
        public static bool IsTestEnabled;

        public static ReceiverFinder CreateReceiverFinder()
        {
            return new ReceiverFinder();
        }

        public static IRemoteSocketServer CreateSocketServer(ushort port)
        {
            return new RemoteSocketServer(port);
        }

        /// <summary>
        /// Looks up the stored configuration whose ReceiverHash equals the device hash and takes
        /// the first match. Without a match, it builds a new ReceiverConfigItem keyed by that same
        /// hash, so the receiver always gets a configuration object. It then opens the port with
        /// per-type settings: T01 at 4800 baud, T02 at 115200 and T03 at 250000, and only T03
        /// passes true as the third argument.
        /// </summary>
        public static IReceiver CreateReceiver(DeviceInfo deviceInfo, ReceiverType type, string comPort)
        {
            ReceiverConfigItem config = ModelInstance.ReceiverConfigInstance.ConfiguredReceivers.Where(x => x.ReceiverHash == deviceInfo.GetDeviceHash()).FirstOrDefault();
            if(config == null)
                config = new ReceiverConfigItem(deviceInfo.GetDeviceHash());

            switch (type)
            {
                case ReceiverType.T01:
                    SerialClass serialT01;
                    try
                    {
                        // Any failure to open or connect is rethrown as ReceiverException with
                        // PortIsBusy, and the original exception and its message are dropped.
                        serialT01 = SerialClass.CreateAndTryConnect(comPort, 4800, false, 2000);
                    }
                    catch (System.Exception)
                    {
                        throw new ReceiverException(ReceiverExceptionType.PortIsBusy);
                    }
                    return new ReceiverT01(config, serialT01);
                case ReceiverType.T02:
                    SerialClass serialT02;
                    try
                    {
                        serialT02 = SerialClass.CreateAndTryConnect(comPort, 115200, false, 2000);
                    }
                    catch (System.Exception)
                    {
                        throw new ReceiverException(ReceiverExceptionType.PortIsBusy);
                    }
                    return new ReceiverT02(config, serialT02);
                case ReceiverType.T03:
                    SerialClass serialT03;
                    try
                    {
                        serialT03 = SerialClass.CreateAndTryConnect(comPort, 250000, true, 2000);
                    }
                    catch
                    {
                        throw new ReceiverException(ReceiverExceptionType.PortIsBusy);
                    }
                    return new ReceiverT03(config, serialT03);
                default:
                    // Any ReceiverType other than T01, T02 and T03 has no receiver class here and
                    // fails at once.
                    throw new System.NotImplementedException();
            }
        }
    }
}
