/*
 * Sets one guild member's promotion level. The level is sent as an int code and exposed as
 * GuildPromotion.Level.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class GuildSetUserPromotionLevelRequest : Operation
    {
        public GuildSetUserPromotionLevelRequest()
        {
        }

        [DataMember(Code = 0)]
        public int UserId { get; set; }

        [DataMember(Code = 1)]
        public int LevelCode { get; set; }

        /// <summary>
        /// Casts both ways with no range check, so an int outside the enum still round-trips
        /// unchanged.
        /// </summary>
        public GuildPromotion.Level Level
        {
            get { return (GuildPromotion.Level)LevelCode; }
            set { LevelCode = (int) value; }
        }

    }
}
