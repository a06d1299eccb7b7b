/*
 * The three receiver families, chosen by hardware generation.
 */
namespace RemoteService.Model
{
    public enum ReceiverType
    {
        T01,
        T02,
        T03
    }
}
