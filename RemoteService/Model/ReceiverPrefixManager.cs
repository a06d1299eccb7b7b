using System;
using System.Collections.Generic;
using System.Linq;

namespace RemoteService.Model
{
    [Flags]
    public enum ReceiverSettingsErrors
    {
        None = 0,
        /// <summary>
        /// Several receivers, and at least one of them without a prefix.
        /// </summary>
        MissingPrefix = 1,
        /// <summary>
        /// The ID ranges of two receivers share numbers.
        /// </summary>
        OverlappingRanges = 2
    }

    /// <summary>
    /// Checks that the ID ranges of several receivers can be told apart.
    /// </summary>
    public static class ReceiverPrefixManager
    {
        public static ReceiverSettingsErrors ValidateSettings(List<IReceiver> receivers)
        {
            ReceiverSettingsErrors errors = ReceiverSettingsErrors.None;
            if (receivers.Count > 1 && receivers.Any(x => !x.Config.UsePrefix))
            {
                errors |= ReceiverSettingsErrors.MissingPrefix;
            }
            for (int i = 0; i < receivers.Count; i++)
            {
                for (int j = i + 1; j < receivers.Count; j++)
                {
                    if (receivers[i].Config.GetMinIDWithPrefix() <= receivers[j].Config.GetMaxIDWithPrefix() &&
                        receivers[j].Config.GetMinIDWithPrefix() <= receivers[i].Config.GetMaxIDWithPrefix())
                    {
                        errors |= ReceiverSettingsErrors.OverlappingRanges;
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// The highest ID with prefix when the settings are valid; otherwise the highest MaxID, as
        /// if no prefix were set.
        /// </summary>
        public static int GetDefaultDeviceCount(List<IReceiver> receivers)
        {
            if (receivers.Count == 0)
            {
                return 0;
            }
            if (ValidateSettings(receivers) == ReceiverSettingsErrors.None)
            {
                return receivers.Max(x => x.Config.GetMaxIDWithPrefix());
            }
            return receivers.Max(x => x.Config.MaxID);
        }
    }
}
