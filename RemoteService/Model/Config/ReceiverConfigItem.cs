using System;

namespace RemoteService.Model.Config
{
    /// <summary>
    /// Settings of one receiver, found again by its device hash at the next start.
    /// </summary>
    public class ReceiverConfigItem
    {
        /// <summary>
        /// Chosen here: a prefix moves the IDs by whole thousands. Remote numbers stay below 1000
        /// (ProtocolEngineT01 refuses higher ones, T02 numbers end at 623), so the ranges of two
        /// prefixes never share a number; a larger MaxID shows up as an overlap in
        /// ReceiverPrefixManager.
        /// </summary>
        public const int PrefixStep = 1000;

        /// <summary>
        /// Highest ID of a receiver that has not been set up yet; chosen here.
        /// </summary>
        public const int DefaultMaxID = 40;

        private int maxID = DefaultMaxID;
        private bool usePrefix;
        private int prefix;

        public event EventHandler ConfigChanged;

        public ReceiverConfigItem()
            : this(String.Empty)
        {
        }

        public ReceiverConfigItem(string hash)
        {
            ReceiverHash = hash;
        }

        public string ReceiverHash { get; set; }

        public int MaxID
        {
            get { return maxID; }
            set
            {
                if (maxID != value)
                {
                    maxID = value;
                    OnConfigChanged();
                }
            }
        }

        public bool UsePrefix
        {
            get { return usePrefix; }
            set
            {
                if (usePrefix != value)
                {
                    usePrefix = value;
                    OnConfigChanged();
                }
            }
        }

        public int Prefix
        {
            get { return prefix; }
            set
            {
                if (prefix != value)
                {
                    prefix = value;
                    OnConfigChanged();
                }
            }
        }

        /// <summary>
        /// The prefix in force: 0 when UsePrefix is off.
        /// </summary>
        public int GetPrefix()
        {
            return UsePrefix ? Prefix : 0;
        }

        public int GetMinIDWithPrefix()
        {
            return GetPrefix() * PrefixStep + 1;
        }

        public int GetMaxIDWithPrefix()
        {
            return GetPrefix() * PrefixStep + MaxID;
        }

        private void OnConfigChanged()
        {
            if (ConfigChanged != null)
            {
                ConfigChanged(this, EventArgs.Empty);
            }
        }
    }
}
