/*
 * Accumulates a user's match statistics for one challenge restart number: summed life time in
 * seconds and summed places, kills, deaths, finished and played match counts, a first-rank flag,
 * sessions without a level-up, and battles. The constructor fills only the restart number and the
 * user, and every counter starts at zero.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserSmartChallengeTracker
	{
		public UserSmartChallengeTracker(int challengeRestartNumber, User user)
		{
			ChallengeRestartNumber = challengeRestartNumber;
			User = user;
		}

		public UserSmartChallengeTracker()
		{
		}

		public virtual int Id {get;set;}
		public virtual User User {get;set;}
		public virtual int ChallengeRestartNumber {get;set;}
		public virtual int MatchLifeTimeSumS {get;set;}
		public virtual int MatchPlaceSum {get;set;}
		public virtual int Kills {get;set;}
		public virtual int Deaths {get;set;}
		public virtual int MatchFinishedCounter {get;set;}
		public virtual int MatchPlayedCounter {get;set;}
		public virtual bool AchievedFirstRank {get;set;}
		public virtual int SessionsWithoutLevelUp {get;set;}
		public virtual int Battles {get;set;}
	}
}
