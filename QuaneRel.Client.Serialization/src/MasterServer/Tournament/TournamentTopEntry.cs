/*
 * Wraps a ranking row, an Id and an Xp value, around a published-info entity, with user and guild
 * specialisations. The user one uses the PublishedInfo type nested in User, brought in by using
 * static. The guild one uses an alias to avoid the name clash. Each specialisation's Configure
 * hands a StaticDataService to its entity and stores the entity back.
 */
namespace QuaneRel.MasterServer.Tournament
{
    using System;

    using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;
    using static QuaneRel.Db.Model.Entities.User;
    using QuaneRel.Db.Model.Services;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public abstract class TournamentTopEntry<T>
    {
        public TournamentTopEntry(int id, int xp, T entity)
        {
            this.Id = id;
            this.Xp = xp;
            this.Entity = entity;
        }

        public TournamentTopEntry()
        {
        }

        public int Id { get; set; }

        public int Xp { get; set; }

        public T Entity { get; set; }
    }

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class UserTopEntry : TournamentTopEntry<PublishedInfo>
    {
        public UserTopEntry(int id, int xp, PublishedInfo entity)
            : base(id, xp, entity)
        {
        }

        public UserTopEntry()
        {
        }

        public void Configure(StaticDataService staticData)
        {
            // Copies Entity to a local, configures it, then assigns it back. If the entity type is
            // a struct, calling Configure on the property directly would change only a temporary
            // copy.
            var entity = this.Entity;
            entity.Configure(staticData);
            this.Entity = entity;
        }
    }

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class GuildTopEntry : TournamentTopEntry<GuildPublishedInfo>
    {
        public GuildTopEntry(int id, int xp, GuildPublishedInfo entity)
            : base(id, xp, entity)
        {
        }

        public GuildTopEntry()
        {
        }

        public void Configure(StaticDataService staticData)
        {
            // Follows the same copy, configure and write-back sequence as UserTopEntry.Configure.
            var entity = this.Entity;
            entity.Configure(staticData);
            this.Entity = entity;
        }
    }
}
