/*
 * Holds an XML-RPC reply whose "return" struct carries a numeric code; a code of zero counts as a
 * valid response.
 */
using CookComputing.XmlRpc;

namespace RemoteService.Model.XmlRpc.Protocol
{
    public class Response
    {
        [XmlRpcMemberAttribute("return")]
        public XmlRpcStruct ret;
        public object data;


        public bool IsValidResponse()
        {
            return this.GetCode() == 0;
        }

        public int GetCode()
        {
            return (int)ret["code"];
        }
    }
}
