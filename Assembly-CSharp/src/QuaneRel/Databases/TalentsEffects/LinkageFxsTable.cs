/*
 * Returns a copy of the entry whose HeroAlias is replaced when it is universal; the struct is
 * passed by value, so callers must use the result.
 */
using QuaneRel.Databases.Base;

namespace QuaneRel.Databases.TalentsEffects
{
    public class LinkageFxsTable : DatabaseTable<LinkageFxEntity>
    {
		public static LinkageFxEntity SetUniversal(LinkageFxEntity entity, string aliasName){
			if (entity.IsUniversal)
				entity.HeroAlias = aliasName;
			return entity;
		}
    }
}
