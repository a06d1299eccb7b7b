/*
 * Declares the callback signature for a single remote's identifier and its data value.
 */
namespace RemoteService.Model.T01.Protocol
{
    public delegate void T01AnswerHandler(int remoteID, int remoteData);
}
