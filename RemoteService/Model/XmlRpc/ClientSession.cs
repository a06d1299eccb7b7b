using System;

namespace RemoteService.Model.XmlRpc
{
    public partial class Client
    {
        /// <summary>
        /// Establishes the session with the client's sid and agent ID before the first call.
        /// </summary>
        private void checkSession()
        {
            if (!sessionEstablished)
            {
                start(Convert.ToInt32(sid), agentId);
                sessionEstablished = true;
            }
        }
    }
}
