/*
 * Value type pairing a test id and name with a numeric state.
 */
namespace RemoteService.Model.XmlRpc.Protocol
{
    public struct ResultsHeader
    {
        public int TestId { get; set; }

        public string Name { get; set; }

        public int State { get; set; }
    }
}
