/*
 * Extension helpers for talents and buffs: resolving the ability behind a buff, finding icon
 * sprites, building descriptions and stepping through rarity levels. Icon lookup first tries the
 * talents-effects database loaded by Init. It then falls back to a name-based search across fixed
 * sprite sheets through SpriteSheetRepository, ending at a default buff sprite. Descriptions go
 * through one shared TalentsDescriptionBuilder, so its caches serve every caller.
 */
using System;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using QuaneRel.Client;
using QuaneRel.Databases.Base;
using QuaneRel.Databases.TalentsEffects;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Utils
{
	public static class TalentsUtility
	{
		public enum TalentDescType
		{
			SHORT,
			LONG,
		}

		private const char SEPARATOR = '_';
		private const string BUFF = "buff";
		private const string BUFF_ATTACK_DEC = "Buffs_AttackDec";
		private const string BUFF_SPEED_DEC = "Buffs_SpeedDec";
		private const string ABILITY = "abilit";
		private static readonly string[] BUFF_SHEETS = {"UI/buff_icons/Buffs"};
		private static readonly string[] ABILITY_SHEETS = {"UI/ability_icons/abilities_tier_1_tier2", "UI/ability_icons/abilities_tier_3", "UI/ability_icons/Retina"};
		private static readonly TalentsDescriptionBuilder DescriptionBuilder = new TalentsDescriptionBuilder(5);
		private static readonly int[] DependedIds = {142, 175, 178, 256, 314};
		private static Database _database;

		#region API
		public static void Init(global::Databases.DatabaseProvider databaseProvider)
		{
			// This must run before any Id-based GetIcon call, since that call reads _database.
			_database = databaseProvider.GetDatabase("GameEntities/Databases/TalentsEffectsDatabase");
		}

		public static int GetAbilityId(this ActorBuff buff)
		{
			if (buff == null)
			{
				return -1;
			}

			// Prefers the source ability's database Id, then the passive ability Id from the
			// shared settings, and otherwise gives -1; a null buff also gives -1.
			int abilityId = buff.SourceAbility == null ? -1 : buff.SourceAbility.DbEntity.Id;

			if (abilityId < 0 && buff.SharedSettings.PasssiveAbilityId != null)
			{
				abilityId = buff.SharedSettings.PasssiveAbilityId.Value;
			}

			return abilityId;
		}

		[CanBeNull]
		public static Sprite GetIcon(this Ability ability)
		{
			return GetIcon(ability.Id)
			       ?? GetIcon(GetIconName(ability));
		}

		[CanBeNull]
		public static Sprite GetIcon(this int id)
		{
			LinkageFxEntity linkage = _database.GetEntity<LinkageFxEntity>((e) => e.HasId(id));
			return _database.GetEntity<TalentIcon>((i) => i.Equalse(linkage)).Sprite;
		}

		[CanBeNull]
		public static Sprite GetIcon([CanBeNull] this string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			if (!string.Equals(name, BUFF_ATTACK_DEC) && !string.Equals(name, BUFF_SPEED_DEC))
			{
				// The two buff names kept in their original case contain neither lowercase "buff"
				// nor "abilit", so they skip the sheet lists and go straight to the
				// single-argument GetSprite.
				name = name.ToLower();
			}

			if (name.Contains(BUFF))
			{
				return GetSprite(name, BUFF_SHEETS);
			}

			if (name.Contains(ABILITY))
			{
				return GetSprite(name, ABILITY_SHEETS);
			}

			return GetSprite(name);
		}

		[NotNull]
		public static string GetIconName([CanBeNull] Ability ability)
		{
			if (ability == null || ability.Class == null)
			{
				return BUFF_SPEED_DEC;
			}

			// For example, class Mage and ability Fireball give "Mage_Fireball", which
			// GetIcon(string) lowercases before searching.
			return ability.Class.Name + SEPARATOR + ability.Name;
		}

		private static Sprite GetSprite(string name, string[] paths)
		{
			Sprite sprite = null;
			SpriteSheetRepository repository = SpriteSheetRepository.Instance;
			foreach (string path in paths)
			{
				sprite = repository.GetSpriteByName(name, path, false, string.Empty);
				if (sprite != null)
				{
					break;
				}
			}
			// Sheets are tried in order and the first hit wins; a miss on every sheet falls
			// through to the generic chain.
			return sprite ?? GetSprite(name);
		}

		private static Sprite GetSprite(string name)
		{
			SpriteSheetRepository repository = SpriteSheetRepository.Instance;
			// The fallback chain tries a sheet named after the sprite itself, then the third
			// ability sheet, and finally the attack-decrease buff sprite, whatever name was asked
			// for.
			return repository.GetSpriteByName(name, name, false, string.Empty)
			       ?? repository.GetSpriteByName(name, ABILITY_SHEETS[2], false, string.Empty)
			       ?? repository.GetSpriteByName(BUFF_ATTACK_DEC, BUFF_SHEETS[0], false, string.Empty);
		}

		public static string GetDescription(this Ability ability, int level, TalentDescType type = TalentDescType.LONG)
		{
			return DescriptionBuilder.GetDescription(ability, level, type);
		}

		public static AbilityRarityLevel NextLevel(this Ability talent, QuaneRel.Db.Model.Entities.UserAbility userAbility)
		{
			return talent.NextLevel(userAbility.UpgradeLevel);
		}

		public static AbilityRarityLevel NextLevel(this Ability talent, int currentLevel)
		{
			int maxkey = talent.Rarity.Levels.Keys.Max();
			int minkey = talent.Rarity.Levels.Keys.Min();
			// Clamps the level into the key range before stepping; the key set must not be empty,
			// since Max and Min throw on an empty set.
			currentLevel = currentLevel <= maxkey ? currentLevel > minkey ? currentLevel : minkey : maxkey;
			// With keys 1 to 3: level 0 clamps to 1 and yields 2, level 3 stays at 3, and level 7
			// clamps to 3 and yields 3.
			int nextLevel = !talent.HasNextLevel(currentLevel) ? currentLevel : currentLevel + 1;

			return talent.Rarity.Levels[nextLevel];
		}

		public static bool HasNextLevel(this Ability talent, QuaneRel.Db.Model.Entities.UserAbility userAbility)
		{
			return talent.HasNextLevel(userAbility.UpgradeLevel);
		}

		public static bool HasNextLevel(this Ability talent, int currentLevel)
		{
			// Checks only the key one above, with no clamping, so levels outside the key range are
			// answered as they stand.
			return talent.Rarity.Levels.ContainsKey(currentLevel + 1);
		}

		#region Statics
		public static bool IsVisualizable(this ActorBuff buff)
		{
			return !buff.SharedSettings.InvisibleToClient;
		}

		public static bool DependsTalent(int abilityId)
		{
			return DependedIds.Contains(abilityId);
		}

		public static bool NeedToIgnore(this ActorBuff buff)
		{
			int abilityId = GetAbilityId(buff);

			// Buffs from these two ability Ids get special filtering; any other buff, including a
			// null one that resolves to -1, is never ignored.
			if (abilityId == 318)
			{
				return !buff.IsVisualizable();
			}

			if (abilityId == 245 && buff.SharedSettings.Name.IndexOf("Dispel", StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				return true;
			}

			return false;
		}
		#endregion
		#endregion
	}
}
