/*
 * Tracks a user's progress in one smart challenge: the status, a success count measured against
 * the challenge's criteria, the reward amount and category, and an event argument. The full
 * constructor links the user and the challenge, takes the reward category from the challenge, and
 * starts with WasUpdateViewed true.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserSmartChallenge
	{
		public UserSmartChallenge()
		{
		}

		public UserSmartChallenge(User user, SmartChallenge smartChallenge, int reward, string eventArgument)
		{
			User = user;
			SmartChallenge = smartChallenge;
			Reward = reward;
			EventArgument = eventArgument;
			// Reads from smartChallenge, so a null challenge throws here.
			RewardCategory = smartChallenge.RewardCategory;
			WasUpdateViewed = true;
		}

		public virtual int Id {get;set;}
		public virtual UserSmartChallengeStatus Status {get;set;}
		public virtual Int32 SuccessCounter {get;set;}
		public virtual SmartChallenge SmartChallenge {get;set;}
		public virtual Boolean WasUpdateViewed {get;set;}
		public virtual Int32 Reward {get;set;}
		public virtual SmartChallengeRewardCategory RewardCategory {get;set;}
		public virtual User User {get;set;}
		public virtual String EventArgument {get;set;}

		public override string ToString()
		{
			// Null-conditional access prints an empty name and criteria instead of throwing when
			// SmartChallenge is missing.
			return $"Challenge {Id}: {Status} ({SmartChallenge?.Name}, arg = {EventArgument}) = {SuccessCounter}/{SmartChallenge?.SuccessCounterCriteria}";
		}
	}
}
