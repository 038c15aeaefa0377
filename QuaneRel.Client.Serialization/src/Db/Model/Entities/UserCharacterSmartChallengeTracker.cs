/*
 * Counts per-character battles, kills, deaths and ability equips under a challenge restart number;
 * it is serialized under model id 1, unlike the model-3 entities.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 1), Serializable]
	public class UserCharacterSmartChallengeTracker
	{
		public UserCharacterSmartChallengeTracker(int challengeRestartNumber, Character character)
		{
			ChallengeRestartNumber = challengeRestartNumber;
			// Keeps only the character's Id, so a null character throws here.
			CharacterId = character.Id;
		}

		public UserCharacterSmartChallengeTracker()
		{
		}

		public virtual int Id {get;set;}
		public virtual int BattlesDuringSmartChallenge {get;set;}
		public virtual int? CharacterId {get;set;}
		public virtual int ChallengeRestartNumber {get;set;}
		public virtual int Kills {get;set;}
		public virtual int Deaths {get;set;}
		public virtual int AbilityEquipCounter {get;set;}
	}
}
