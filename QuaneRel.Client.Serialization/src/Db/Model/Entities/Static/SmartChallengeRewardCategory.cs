/*
 * Kinds of reward a smart challenge grants, numbered from zero.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    public enum SmartChallengeRewardCategory
    {
        Coins,
        Gold,
        Experience
    }
}
