/*
 * A flat, serializable summary of a guild with the same descriptive fields as Guild but no member,
 * request, invite or badge sets. The XP total is held as PersistentXpSum, and the admin id is a
 * plain int rather than nullable.
 */
using System;
using AqlaSerializer;
using QuaneRel.Db.Model.Services;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class GuildShortInfo
    {
        public virtual Int32 Id { get; set; }

        public virtual Int32 AdminUserId { get; set; }

        public virtual String Name { get; set; }

        public virtual Guild.JoinStatus Status { get; set; }

        public virtual Int32 PersistentXpSum { get; set; }

        public virtual String Image { get; set; }

        public virtual String Flag { get; set; }

        public virtual int League { get; set; }

        public virtual String Country { get; set; }

        public virtual String Signature { get; set; }

        public virtual string BadgeCustomData { get; set; }

        public virtual Int32? GuildBadgePresetInfoId { get; set; }

        public virtual Int32 UserLeaveCounter { get; set; }

        public virtual Int32 UserJoinCounter { get; set; }

        public virtual Int32 TournamentXP { get; set; }
    }
}
