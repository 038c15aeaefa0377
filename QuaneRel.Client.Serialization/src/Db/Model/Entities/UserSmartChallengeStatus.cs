/*
 * Progress of a user's smart challenge: new, completed, then collected.
 */
namespace QuaneRel.Db.Model.Entities
{
    public enum UserSmartChallengeStatus
    {
        New,
        Completed,
        Collected
    }
}
