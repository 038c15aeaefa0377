/*
 * Holds one player's stored state for an ability, serialized by AqlaSerializer under model id 3.
 * The parameterless constructor serves deserialization; the other copies only the ability's Id, so
 * every other field keeps its default.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserAbility
	{
		public UserAbility()
		{
		}

		public UserAbility(Ability ability)
		{
			AbilityId = ability.Id;
		}


		public virtual int Id {get;set;}
		public virtual Int32? AbilityId {get;set;}
		public virtual Boolean IsSelected {get;set;}
		public virtual Int32 BonusUsages {get;set;}
		public virtual DateTime? BonusBoostEndAt {get;set;}
		public virtual Int32 ClientSortToken {get;set;}
		public virtual Int32 BattlesDuringSmartChallenge {get;set;}
		public virtual Boolean EquippedAtLeastOnce {get;set;}
		public virtual Boolean HasRewardedVideoFreeBoost {get;set;}
		public virtual Int32 Cards {get;set;}
		/// <summary>
		/// Starts at 1 rather than 0 for objects made by either constructor.
		/// </summary>
		public virtual Int32 UpgradeLevel {get;set;} = 1;
		public virtual Boolean IsViewed {get;set;}
	}
}
