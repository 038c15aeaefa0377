using System;
using EZData;

namespace UI.Match.BattleResults
{
	/// <summary>
	/// Bound view model for the result part of one player row: rating change and an optional battle
	/// achievement.
	/// </summary>
	public class ResultPlayerStatContext : Context
	{
		// Declare a new Property to create PropertyBoundContexts on receivers.
		private readonly Property<Int32> _privateRatingDeltaProperty = new Property<Int32>();
		private readonly Property<Boolean> _privateHasBattleAchievementProperty = new Property<Boolean>();
		private readonly Property<String> _privateBattleAchievementProperty = new Property<String>();

		public ResultPlayerStatContext() {}

		/// This Property holds the RatingDelta property value; when its value changes, the PropertyBoundContext's RatingDelta property will be changed.
		public Property<Int32> RatingDeltaProperty 
		{
			get { return _privateRatingDeltaProperty; }
		}
		///<summary>Gets or sets the value of the RatingDeltaProperty Property.</summary>
		public Int32 RatingDelta 
		{
			get { return RatingDeltaProperty.GetValue(); }
			// MatchResultsContext.SetPlayerStat writes this twice, first the stored battle rating
			// and then adding the entry's own delta, so the shown value is the sum of both.
			set { RatingDeltaProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the HasBattleAchievement property value; when its value changes, the PropertyBoundContext's HasBattleAchievement property will be changed.
		public Property<Boolean> HasBattleAchievementProperty
		{
			get { return _privateHasBattleAchievementProperty; }
		}

		///<summary>Gets or sets the value of the HasBattleAchievementProperty Property.</summary>
		public Boolean HasBattleAchievement
		{
			get { return HasBattleAchievementProperty.GetValue(); }
			// Kept as its own flag so the view can hide the achievement slot without testing the
			// string for null or empty.
			set { HasBattleAchievementProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the BattleAchievement property value; when its value changes, the PropertyBoundContext's BattleAchievement property will be changed.
		public Property<String> BattleAchievementProperty
		{
			get { return _privateBattleAchievementProperty; }
		}
		///<summary>Gets or sets the value of the BattleAchievementProperty Property.</summary>
		public String BattleAchievement
		{
			get { return BattleAchievementProperty.GetValue(); }
			set { BattleAchievementProperty.SetValue(value, raiseLocalValueChanged: false); }
		}
	}
}
