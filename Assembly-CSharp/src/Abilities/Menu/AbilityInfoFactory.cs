using QuaneRel.Common;
using QuaneRel.Heroes.Abilities;

namespace Abilities.Menu
{
    /// <summary>
    /// Builds the text info shown for an ability in the menu.
    /// </summary>
    public class AbilityInfoFactory
    {
        public BasicAbilityInfo Create(ComplexAbilitySettings settings, bool doubled)
        {
            var info = new DefaultAbilityInfo(settings, doubled);
            info.Settings = settings.Normal;
            info.Configure();
            return info;
        }
    }
}
