/*
 * Ability info that keeps the base text lookup and never requires a locked target.
 */
using QuaneRel.Common;

namespace QuaneRel.Heroes.Abilities
{
    public class DefaultAbilityInfo : BasicAbilityInfo
    {
        public DefaultAbilityInfo(ComplexAbilitySettings settings, bool doubled) : base(settings, doubled)
        {
            NeedLockedTarget = false;
        }
    }
}
