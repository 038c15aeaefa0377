/*
 * Byte parameter keys in the high range: GameId is 255 and the rest lie between 219 and 230.
 */
namespace QuaneRel.Operations
{
    public enum ParameterCode : byte
    {
        Address = 230,
        PeerCount = 229,
        GameCount = 228,
        MasterPeerCount = 227,
        GameId = 255,
        ApplicationId = 224,
        AppVersion = 220,
        NodeId = 219,
    }
}
