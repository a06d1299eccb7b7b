using System;

namespace RemoteService.Model.XmlRpc
{
    /// <summary>
    /// One entry of the server's log, as the array of values the server sent.
    /// </summary>
    public class Shadow
    {
        public object[] Values { get; private set; }

        public Shadow(object[] values)
        {
            Values = values;
        }

        public override string ToString()
        {
            return String.Join(", ", Values);
        }
    }
}
