/*
 * Polling intervals received from the server, each -1 until the reply fills it. IsValid requires
 * all three to be positive.
 */
namespace RemoteService.Model.XmlRpc.Protocol
{
    public class ServerConfig
    {
        public int ActivityReportInterval = -1;
        public int TestGetCurrentInterval = -1;
        public int ModulesGetActionInterval = -1;

        public bool IsValid() 
        {
            return (ActivityReportInterval > 0) && 
                   (TestGetCurrentInterval > 0) &&
                   (ModulesGetActionInterval > 0);
        }

        /// <summary>
        /// Integer division truncates: 2500 ms gives 2, while 999 ms, zero or any negative value
        /// gives 1.
        /// </summary>
        public static int RoundToSeconds(int ms) 
        {
            int sec = ms / 1000;
            if (sec <= 0)
            {
                return 1;
            }
            return sec;
        }
    }
}
