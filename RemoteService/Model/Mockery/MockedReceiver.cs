/*
 * Builds a mock receiver on the shared receiver base, lets its device count be set, and formats a
 * one-line summary of it.
 */
using System;
using RemoteService.Model.Config;

namespace RemoteService.Model.Mockery
{
    /// <summary>
    /// делает виртуального приемника
    /// </summary>
    public class MockedReceiver : ReceiverBase
    {
        public MockedReceiver(ReceiverConfigItem config, ReceiverState state) : base(config, state)
        {
        }
        
        public void SetNumberOfDevices(int max)
        {
            // The device count is stored as the config's maximum ID, so it also moves the upper ID
            // in the summary.
            this.Config.MaxID = max;
        }

        public override string ToString()
        {
            // With MaxID 5, the text begins "Receiver, 5 devices".
            return String.Format("Receiver, {0} devices, ID: {1} - {2}, prefix: {3}",
                                 Config.MaxID, Config.GetMinIDWithPrefix(), Config.GetMaxIDWithPrefix(), config.GetPrefix());
        }

        public void Dispose()
        {
        }
    }
}
