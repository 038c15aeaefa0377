/*
 * Table type holding VisualFxEntity entries for Database lookups by type.
 */
using QuaneRel.Databases.Base;

namespace QuaneRel.Databases.TalentsEffects
{
    public class VisualFxTable : DatabaseTable<VisualFxEntity>
    {
    }
}
