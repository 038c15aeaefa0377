/*
 * Challenge grades, implicitly numbered from zero, from Easy through FirstEnter.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    public enum ChallengeGrade
    {
        Easy,
        Normal,
        Hard,
        Premium,
        FirstEnter,
    }
}
