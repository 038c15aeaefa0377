/*
 * Smart challenge categories, numbered from zero in declaration order.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    public enum SmartChallengeCategory
    {
        FirstTime,
        PlayMore,
        PlayHarder,
        SpendMore,
        PayMore,
        GiveFirst,
    }
}
