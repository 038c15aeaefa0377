namespace QuaneRel.Heroes.Views
{
    /// <summary>
    /// Attack view of a ranged hero; it uses the common attack animation.
    /// </summary>
    public class RangeHeroAttackView : AbstractHeroAttackView
    {
    }
}
