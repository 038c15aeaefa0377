/*
 * Table type holding HeroFxEntity entries for Database lookups by type.
 */
using QuaneRel.Databases.Base;

namespace QuaneRel.Databases.TalentsEffects
{
    public class HeroesFxTable : DatabaseTable<HeroFxEntity>
    {
    }
}
