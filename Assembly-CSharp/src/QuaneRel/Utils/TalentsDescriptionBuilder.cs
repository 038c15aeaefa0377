/*
 * Produces localized talent descriptions for an ability at a given level and remembers them. The
 * text comes from a localization key built by the name formatter. It is filled with the ability's
 * description values through a formatter configured with the level. Results are kept in separate
 * long and short caches keyed by ability Id, and each entry records the level it was built for.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities.Static;
using UnityEngine;
using Utils.Formaters;

namespace QuaneRel.Utils
{
	internal class TalentsDescriptionBuilder
	{
		private const string SHEET = "localization";
		private const string DEFAULT_LONG_DESCRIPTION = "Description placeholder. Somethis is wrong with localization! {0:%}";

		private readonly TalentsDescriptionFormater _descFormater;
		private readonly TalentsNameFormater _nameFormater;
		private readonly Dictionary<int, CacheItem> _cache4Long;
		private readonly Dictionary<int, CacheItem> _cache4Short;
		/// <summary>
		/// A reused argument buffer; slot 0 is never written here and stays null, while the
		/// ability's values go in slots 1 onward.
		/// </summary>
		private object[] _formatArgs;

		public TalentsDescriptionBuilder(int initialArgsCount)
		{
			_formatArgs = new object[initialArgsCount + 1];
			_cache4Long = new Dictionary<int, CacheItem>();
			_cache4Short = new Dictionary<int, CacheItem>();
			_descFormater = new TalentsDescriptionFormater();
			_nameFormater = new TalentsNameFormater();
		}

		public string GetDescription(Ability ability, int level, TalentsUtility.TalentDescType type)
		{
			if (ability == null)
			{
				return string.Empty;
			}

			string text;

			if (TryGetFromCache(ability, level, type, out text))
			{
				return text;
			}

			text = Build(ability, level, type);
			// Plain Add cannot hit an existing key here, because TryGetFromCache removes a stale
			// entry for this Id before returning false. Empty text from a failed format is cached
			// too.
			GetChache(type).Add(ability.Id, new CacheItem { Description = text, Level = level });

			return text;
		}

		private bool TryGetFromCache(Ability ability, int level, TalentsUtility.TalentDescType type, out string description)
		{
			Dictionary<int, CacheItem> cache = GetChache(type);
			description = string.Empty;

			if (!cache.ContainsKey(ability.Id))
			{
				return false;
			}

			CacheItem item = cache[ability.Id];

			if (item.Level == level)
			{
				description = cache[ability.Id].Description;
				return true;
			}

			// A level change evicts the old entry, so the caller can rebuild and re-add it.
			cache.Remove(ability.Id);

			return false;
		}

		private string Build(Ability ability, int level, TalentsUtility.TalentDescType type)
		{
			string nameFormat = type == TalentsUtility.TalentDescType.LONG ? _nameFormater.FormatLong : _nameFormater.FormatShort;
			string name = string.Format(_nameFormater, nameFormat, ability).ToUpper();
			string format = !Language.Has(name, SHEET) ? DEFAULT_LONG_DESCRIPTION : Language.Get(name, SHEET);

			// The formatter is configured with the level here, before string.Format uses it in
			// Format below.
			_descFormater.Configure(level);

			object[] suf = ability.Description == null ? new object[0] : ability.Description.ToArray();

			return Format(format, suf);
		}

		private string Format(string format, object[] args)
		{
			if (args.Length + 1 > _formatArgs.Length)
			{
				Array.Resize(ref _formatArgs, args.Length + 1);
			}

			for (int i = 1; i < _formatArgs.Length; i++)
			{
				// Slots past the supplied values are set to null so that values from an earlier,
				// longer call do not linger: with 6 slots and 2 values, slots 1 and 2 get the
				// values and slots 3 to 5 become null.
				_formatArgs[i] = args.Length <= i - 1 ? null : args[i - 1];
			}

			try
			{
				return string.Format(_descFormater, format, _formatArgs);
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("Exception occures {1} cause format {0}", format, e.Message);
			}

			return string.Empty;
		}

		private Dictionary<int, CacheItem> GetChache(TalentsUtility.TalentDescType type)
		{
			return type == TalentsUtility.TalentDescType.LONG ? _cache4Long : _cache4Short;
		}

		private struct CacheItem
		{
			public int Level;
			public string Description;
		}
	}
}
