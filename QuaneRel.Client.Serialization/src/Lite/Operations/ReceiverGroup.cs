/*
 * Who receives a raised event: others, everyone, or the master client.
 */
namespace Lite.Operations
{
    public enum ReceiverGroup
    {
        Others = 0,
        All = 1,
        MasterClient = 2,
    }
}
