/*
 * Who may see a user's online status: anyone, friends only, or nobody.
 */
namespace QuaneRel.Db.Model.Entities
{
    public enum PublishingOnlineStatusMode
    {
        Anyone,
        Friends,
        None,
    }
}
