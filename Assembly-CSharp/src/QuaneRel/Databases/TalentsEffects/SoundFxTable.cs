/*
 * Table type holding SoundFxEntity entries for Database lookups by type.
 */
using QuaneRel.Databases.Base;

namespace QuaneRel.Databases.TalentsEffects
{
    public class SoundFxTable : DatabaseTable<SoundFxEntity>
    {
    }
}
