/*
 * Holds a player's tournament outcome: rewards, positions and collected flags for the class,
 * global, guild, league and guild-league tables, plus league promotion and first-place bonuses.
 * IsCollectable reports whether any reward is still pending. Position packs the five integer
 * positions into a TournamentUserPosition, which ToString prints.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.MasterServer.Tournament;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserTournamentNewRewards
	{
		public virtual int Id {get;set;}

		public virtual DateTime Timestamp {get;set;}

		public virtual Reward GuildReward {get;set;}
		public virtual Boolean GuildRewardCollected {get;set;}

		public virtual Int32 GuildPosition {get;set;}
		public virtual Single GuildRewardK { get; set; }

		public virtual Reward GlobalReward {get;set;}
		public virtual Int32 GlobalPosition {get;set;}
		public virtual Boolean GlobalRewardCollected {get;set;}

		public virtual Reward LeagueReward {get;set;}
		/// <summary>
		/// A promotion bonus counts as a reward even when LeagueReward is null; any nonzero bonus,
		/// negative included, makes this true.
		/// </summary>
		public virtual Boolean HasLeagueRewardOrPromotionBonus { get { return (LeagueReward != null) || (LeaguePromotionBonusCoins != 0); } }
		public virtual Int32 LeaguePromotionBonusCoins { get; set; }

		public virtual Int32 LeagueFirstPlaceBonusGold { get; set; }
		public virtual Boolean LeagueFirstPlaceBonusCollected { get; set; }

		public virtual Boolean LeagueRewardCollected {get;set;}

		public virtual Int32 LeaguePosition {get;set;}
		public virtual Int32 LeaguePromotion {get;set;}

		public virtual Boolean GuildLeagueRewardCollected { get; set; }
		public virtual Reward GuildLeagueReward { get; set; }
		public virtual Int32 GuildLeaguePromotionBonusCoins { get; set; }
		public virtual Int32 GuildLeagueFirstPlaceBonusGold { get; set; }
		public virtual Boolean GuildLeagueFirstPlaceBonusCollected { get; set; }
		public virtual Boolean HasGuildLeagueRewardOrPromotionBonus { get { return (GuildLeagueReward != null) || (GuildLeaguePromotionBonusCoins != 0); } }
		public virtual Int32 GuildLeaguePosition { get; set; }
		public virtual Int32 GuildOldLeague {get;set;}
		public virtual Int32 GuildNewLeague {get;set;}
		public virtual Single GuildLeagueRewardK {get;set;}

		public virtual Reward ClassReward {get;set;}
		public virtual Boolean ClassRewardCollected {get;set;}
		public virtual Int32 ClassPosition {get;set;}

		public virtual Boolean IsCollectable
		{
			get
			{
				// Each clause is true when its part is already collected or has nothing to give,
				// and the negation is true if any part is still owed. Example: ClassReward set
				// with ClassRewardCollected false makes the first clause false, so the result is
				// true; with every reward null and both bonus golds 0 the result is false.
				return !((ClassRewardCollected || ClassReward == null)
				    && (GlobalRewardCollected || GlobalReward == null)
				    && (GuildRewardCollected || GuildReward == null)
				    && (LeagueRewardCollected || !HasLeagueRewardOrPromotionBonus)
				    && (GuildLeagueRewardCollected || !HasGuildLeagueRewardOrPromotionBonus)
				    && (LeagueFirstPlaceBonusCollected || LeagueFirstPlaceBonusGold == 0)
				    && (GuildLeagueFirstPlaceBonusCollected || GuildLeagueFirstPlaceBonusGold == 0));
			}
		}

		public virtual TournamentState Tournament { get; set; }

		/// <summary>
		/// Builds a new object on each read and casts each stored int straight to TopPosition
		/// without a range check.
		/// </summary>
		public virtual TournamentUserPosition Position
		{
			get
			{
				return new TournamentUserPosition
				{
					ClassPosition = (TopPosition)ClassPosition,
					GlobalPosition = (TopPosition)GlobalPosition,
					GuildPosition = (TopPosition)GuildPosition,
					LeaguePosition = (TopPosition)LeaguePosition,
					GuildLeaguePosition = (TopPosition)GuildLeaguePosition,
				};
			}
		}

		public UserTournamentNewRewards()
		{
		}

		public override string ToString()
		{
			return "Tournament rewards, positions {" + Position + "}";
		}
	}
}
