/*
 * Holds a guild's id, league, tournament XP and member users; unlike the neighbouring entities, it
 * carries no serialization attributes.
 */
using System;
using AqlaSerializer;
using Iesi.Collections.Generic;

namespace QuaneRel.Db.Model.Entities
{
    public class GuildTournamentLoadingEntity
    {
        public virtual Int32 Id { get; set; }

        public virtual Int32 League { get; set; }

        public virtual ISet<User> Users { get; set; }

        public virtual Int32 TournamentXP { get; set; }
    }
}
