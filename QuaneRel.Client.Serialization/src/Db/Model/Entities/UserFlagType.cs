/*
 * Per-user flag kinds; only lobby global chat is defined.
 */
namespace QuaneRel.Db.Model.Entities
{
    public enum UserFlagType
    {
        LobbyGlobalChat,
    }
}
