/*
 * EZData context type that adds no members of its own.
 */
using EZData;

namespace QuaneRel.Talents
{
    public class TalentParameterContext : EZData.Context
    {
    }
}
