/*
 * Master event reporting a guild promotion level. The level is kept as an int code, Level is the
 * typed view over GuildPromotion.Level, and the constructor sets the level through that view.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class GuildPromotionLevelChangedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int LevelCode { get; set; }

		public GuildPromotion.Level Level
		{
			get { return (GuildPromotion.Level)LevelCode; }
			set { LevelCode = (int)value; }
		}

		public GuildPromotionLevelChangedEvent(GuildPromotion.Level level)
		{
			Level = level;
		}

		public GuildPromotionLevelChangedEvent()
		{
		}
	}
}
