/*
 * Groups a player's frequently changing figures in one serializable record: currencies, XP and
 * rating, tournament XP, lifetime play statistics and averages, earned and spent totals, pot bonus
 * state, rewarded-video counts, login time and VIP countdown. It also links the User and the
 * selected Character. It holds no logic: each member is a virtual auto-property, and PlayStyle is
 * the only one given a non-default starting value.
 */
using System;

using Iesi.Collections.Generic;
using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Common.Shared;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserUpdateableDataContainer
	{
		public UserUpdateableDataContainer()
		{
		}

		#region Properties

		public virtual int Id {get;set;}
		public virtual int Coins {get;set;}
		public virtual int Gold {get;set;}
		public virtual int XP {get;set;}
		public virtual int Rating {get;set;}
		/// <summary>
		/// A float, so fractional potion amounts can be held.
		/// </summary>
		public virtual float StoredPotions {get;set;}
		public virtual DateTime PotionsSetAtTime {get;set;}
		public virtual int TournamentXP {get;set;}
		public virtual int TournamentClassXP {get;set;}
		public virtual int TournamentXpInCurrentGuild {get;set;}
		public virtual int LastLoginGuildUserLeaveCounter {get;set;}
		public virtual int LastLoginGuildUserJoinCounter {get;set;}
		public virtual int MaxUserXPForMatch {get;set;}
		public virtual int TotalPlayTimeS {get;set;}
		public virtual int HighestDamageDealt {get;set;}
		/// <summary>
		/// The averages are stored values, not computed here, so any code that updates the totals
		/// has to update them as well.
		/// </summary>
		public virtual float AverageKillsPerBattle {get;set;}
		public virtual float AverageXPPerBattle {get;set;}
		public virtual float AverageMatchPlace {get;set;}
		public virtual float AverageMatchPlaceIn10Battles {get;set;}
		public virtual int TotalMatchLifeTimeS {get;set;}
		public virtual int TotalMatchDeaths {get;set;}
		public virtual int SessionsWithoutLevelUp {get;set;}
		public virtual int TotalEarnedCoins {get;set;}
		public virtual int TotalEarnedGold {get;set;}
		public virtual int TotalSpentCoins {get;set;}
		public virtual int TotalSpentGold {get;set;}
		public virtual int SuccessIapsMade {get;set;}
		/// <summary>
		/// Created per instance so PlayStyle is non-null after construction, though a caller or the
		/// deserializer can still set it to null.
		/// </summary>
		public virtual Static.PlayStyleEntityComponent PlayStyle {get;set;} = new Static.PlayStyleEntityComponent();
		public virtual int CollectedLootableXP {get;set;}

		public virtual Character SelectedCharacter {get;set;}
		public virtual bool HasBonusRefill {get;set;}
		public virtual User User {get;set;}

		public virtual Int32 PotBonusCoins {get;set;}
		public virtual Int32 PotBonusCollectibleCoins {get;set;}
		public virtual DateTime PotBonusBurnTimerStartAt {get;set;}
		public virtual Int32 PotBonusDecreasedCounter {get;set;}
		public virtual int DifficultyCounter {get;set;}
		public virtual int TotalSessions {get;set;}
		public virtual int MatchFinishedVotes {get;set;}
		public virtual DateTime? LastRewardedVideoViewAt {get;set;}
		public virtual int RewardedVideoViewsThisDay {get;set;}
		public virtual DateTime LastLoginAt {get;set;}

		public virtual DateTime VipCountdownStartAt {get;set;}
		/// <summary>
		/// Nullable, so a missing stored countdown stays distinct from zero seconds.
		/// </summary>
		public virtual int? VipStoredCountdownS {get;set;}
		public virtual int VictoryChestsCounter {get;set;}


		#endregion
	}
}
