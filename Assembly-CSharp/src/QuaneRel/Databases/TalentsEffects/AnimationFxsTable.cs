/*
 * Table type holding AnimationSetupEntity entries for Database lookups by type.
 */
using QuaneRel.Databases.Base;

namespace QuaneRel.Databases.TalentsEffects
{
    public class AnimationFxsTable : DatabaseTable<AnimationSetupEntity>
    {
    }
}
