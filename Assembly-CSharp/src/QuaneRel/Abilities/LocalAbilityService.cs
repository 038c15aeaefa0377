/*
 * Holds no state or behaviour beyond a public parameterless constructor.
 */
using QuaneRel.Heroes.Abilities;
using QuaneRel.Common;
using QuaneRel.Abilities;

namespace QuaneRel.Abilities
{
    public class LocalAbilityService
    {
        public LocalAbilityService() { }
    }
}
