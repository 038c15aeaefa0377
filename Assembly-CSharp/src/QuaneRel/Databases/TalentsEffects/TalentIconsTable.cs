/*
 * Table type holding TalentIcon entries for Database lookups by type.
 */
using QuaneRel.Databases.Base;

namespace QuaneRel.Databases.TalentsEffects
{
    public class TalentIconsTable : DatabaseTable<TalentIcon>
    {
    }
}
