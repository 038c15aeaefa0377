/*
 * An invitation between a user and a guild. It is stored by both ids, carries a published snapshot
 * of each side, and has a viewed flag that tells a new invite from one already seen.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class GuildInvite
    {
        public virtual Int32 Id { get; set; }

        /// <summary>
        /// True when viewed and false when invite is new.
        /// </summary>
        /// <value>The is viewed.</value>
        public virtual Boolean IsViewed { get; set; }

        public virtual DataSharedStorage<User.PublishedInfo> UserPublishedInfo { get; set; }

        public virtual DataSharedStorage<Guild.PublishedInfo> GuildPublishedInfo { get; set; }

        Int32? _guildId, _userId;

        public virtual Int32? GuildId
        {
            get { return _guildId; }
            set { _guildId = value; }
        }

        public virtual Int32? UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
    } // class GuildInvite
} // namespace QuaneRel.Db.Model.Entities
