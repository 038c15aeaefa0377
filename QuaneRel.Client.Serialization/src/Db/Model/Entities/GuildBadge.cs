/*
 * Links a guild to one badge preset by their ids.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class GuildBadge
    {
        public virtual Int32 Id { get; set; }

        public virtual Int32 GuildBadgePresetInfoId { get; set; }

        public virtual Int32 GuildId { get; set; }

        public GuildBadge() { }
        public override string ToString()
        {
            // Prefixes the full type name from base.ToString, giving for example
            // "QuaneRel.Db.Model.Entities.GuildBadge 5 (preset 2)".
            return string.Format("{0} {1} (preset {2})", base.ToString(), Id, GuildBadgePresetInfoId);
        }
    }
}
