/*
 * Request to select or double an ability, validated by Check. Check looks up the ability's static
 * settings, finds the user's character of that ability's class and the user's own copy of the
 * ability, and, when Set is true, checks class level, player level and slot use. Every failure
 * appends a message instead of returning early, so one call can report several problems.
 */
using System;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;
using System.Collections.Generic;
using System.Linq;
using AqlaSerializer;
using QuaneRel.Events.Master;

namespace QuaneRel.Operations.Master
{
	public class SelectOrDoubleAbilitiesRequest : Operation
	{
		bool IsValid
		{
			get { return true; }
		}

		public SelectOrDoubleAbilitiesRequest()  {
		}

		[DataMember(Code = 0)]
		public int AbilityInfoId
		{
			get;
			set;
		}

		[DataMember(Code = 1)]
		public bool Set
		{
			get;
			set;
		}

		[DataMember(Code = 2)]
		public int SelectSetClientSortToken
		{
			get;
			set;
		}

		public bool Check(User dbEntity, bool isInMatching, StaticDataService staticData, DateTime serverUtcNow, out UserAbility userAbility,
			out Character character, out List<string> errors)
		{
			userAbility = null;
			character = null;
			errors = new List<string>();
			if (!IsValid)
			{
				errors.Add("Request is not valid");
			}
			else if (isInMatching)
			{
				errors.Add("Is in matching");
			}
			ComplexAbilitySettings ability;
			// A missing static ability skips the character and ability checks, adding only its own
			// message.
			if (staticData.Abilities.TryGetValue(AbilityInfoId, out ability))
			{
				var classEntity = ability.DbEntity.Class;
				// Picks the first character whose class id equals the ability's class id; if none,
				// its error is added and the Set checks are skipped.
				character = dbEntity.Characters.FirstOrDefault(c => c.PublicInfo.ClassId == classEntity.Id);
				if (character != null)
				{
					userAbility = dbEntity.Abilities.FirstOrDefault(a => a.AbilityId == AbilityInfoId);
					if (userAbility == null)
					{
						errors.Add("No such user ability found");
					}

					if (Set)
					{
						if (character.PublicInfo.Level < ability.DbEntity.RequiresClassLevel)
							errors.Add("Character level is lower than " + ability.DbEntity.RequiresClassLevel);
						if(dbEntity.Level < ability.DbEntity.RequiresPlayerLevel)
							errors.Add("Player level is lower than " + ability.DbEntity.RequiresPlayerLevel);
						// Counts the user's other selected abilities of the same class; with 4
						// slot prices, 3 or more such abilities already selected adds the error.
						if (dbEntity.Abilities.Count(x => UsesSameSlotType(x, ability, staticData)) >= staticData.SlotPrices.Count - 1)
							errors.Add("All slots are used");
					}
				}
				else
				{
					errors.Add("Ability character does not exists");
				}
			}
			else
			{
				errors.Add("Such ability info does not exist");
			}
			// The out values may be filled even when this returns false.
			return errors.Count == 0;
		}
		
		/// <summary>
		/// True when x is selected, is a different ability, and its static settings share the given
		/// ability's class id.
		/// </summary>
		static bool UsesSameSlotType(UserAbility x, ComplexAbilitySettings ability, StaticDataService staticData)
		{
			return x.IsSelected && ability.DbEntity.Id != x.AbilityId && staticData.Abilities[x.AbilityId.Value].DbEntity.Class.Id == ability.DbEntity.Class.Id;
		}
	}
}
