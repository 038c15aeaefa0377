/*
 * Attaches a Reward to a Position within a tournament of a given TournamentRewardType, with a
 * nullable League number.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class TournamentReward
    {
        public virtual int Id { get; set; }

        public virtual TournamentRewardType Type { get; set; }

        public virtual int Position { get; set; }

        public virtual int? League { get; set; }

        public virtual Reward Reward { get; set; }

        /// <summary>
        /// Members take the implicit values 0 to 4 in declaration order. Inserting a member in the
        /// middle renumbers every member after it.
        /// </summary>
        public enum TournamentRewardType
        {
            /// <summary>
            ///     Глобальный турнир
            /// </summary>
            Global, 

            /// <summary>
            ///     Лиги
            /// </summary>
            League, 

            /// <summary>
            ///     Гильдии
            /// </summary>
            Guild, 

            /// <summary>
            ///     Классы
            /// </summary>
            Class, 

            /// <summary>
            ///     Гильдии в лигах
            /// </summary>
            GuildLeague
        }
    }
}
