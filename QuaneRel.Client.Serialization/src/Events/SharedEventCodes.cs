/*
 * Starts at 100, so ChatMessage is implicitly 101.
 */
namespace QuaneRel.Events
{
    public enum SharedEventCodes : byte
    {
        UpgradeDelivered = 100,
        ChatMessage // lobby/match chat
    }
}
