/*
 * Short-backed character class roles, with None as the zero default.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    public enum ClassRole : short
    {
        None = 0,
        Damager = 1,
        Preparer = 2,
        Support = 3,
        Tank = 4,
    }
}
