/*
 * Builds the local player's career statistic lists, filtered by game mode and by hero class. Each
 * time Visible becomes true, it reads the user entity and its characters from the network client,
 * resets both filters to "all", and rebuilds the common, PTK and CTF collections. The mode and
 * hero buttons cycle the filters and rebuild while visible. Per-hero figures come from SumOrOne,
 * which reads an int property by name through reflection. Entries with no data show "---".
 */
using System;
using System.CodeDom;
using EZData;
using QuaneRel;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Profiles.Friends;
using QuaneRel.Profiles.Orden;
using QuaneRel.Profiles.Users;
using Ninject;
using UnityClient;
using System.Linq;
using User = QuaneRel.Db.Model.Entities.User;
using UnityEngine;

namespace QuaneRel.Profiles.Career
{
	public class CareerProfileContext : IDisposable
	{
		/// <summary>
		/// ModesPressed cycles by integer value modulo 3, so the declaration order is the cycle
		/// order. The names also form localization keys such as STAT_FILTER_CTF.
		/// </summary>
		private enum ModeStatFilter
		{
			ALL_MODES,
			CTF,
			PTK
		}

		[Inject]
		public PlayStylePopup PlayStylePopup { get; set; }

		private ModeStatFilter _modeFilter;

		/// <summary>
		/// 0 means all heroes; any other value is a hero ClassId.
		/// </summary>
		private int _heroFilter;

		private readonly INetworkManager _networkManager;
		private readonly LoadingBarContext _loadingBar;

		private User.PublishedInfo _user;
		private CharacterPublicInfoHolder _hero;
		/// <summary>
		/// The highest ClassId among the heroes; the hero cycle wraps to 0 after it.
		/// </summary>
		private int _maxHeroId;
		private CharacterPublicInfoHolder[] _heroes;

		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		private readonly Collection<ProfileStatItem> _privateItems = new Collection<ProfileStatItem>(false);
		private readonly Collection<ProfileStatItem> _privatePTKItems = new Collection<ProfileStatItem>(false);
		private readonly Collection<ProfileStatItem> _privateCTFItems = new Collection<ProfileStatItem>(false);
		private readonly Property<string> _privateModesTextProperty = new Property<string>();
		private readonly Property<string> _privateHeroesTextProperty = new Property<string>();

		public CareerProfileContext(INetworkManager networkManager, LoadingBarContext loadingBar)
		{
			_networkManager = networkManager;
			_loadingBar = loadingBar;

			VisibleProperty.OnChange += OnVisibleChange;
		}

		/// <summary>
		/// Runs only on becoming visible. Enumerable.Max throws on an empty sequence, so this needs
		/// at least one character.
		/// </summary>
		private void OnVisibleChange()
		{
			if (Visible)
			{
				_user = (User.PublishedInfo)_networkManager.Client.User.DbEntity;
				_heroes = _networkManager.Client.User.DbEntity.Characters.Select(x => x.PublicInfo).ToArray();
				_maxHeroId = _heroes.Max(x => x.ClassId);
				SetMode(ModeStatFilter.ALL_MODES);
				SetHero(0);
				LoadItems();
			}
		}

		public void PlayStylePressed()
		{
			Debug.Log("CareerProfileContext -> PlayStylePressed");
			var u = (User.PublishedInfo)_networkManager.Client.User.DbEntity;
			this.PlayStylePopup.ShowPlayerStyleInfo(u);
		}

		public void ModesPressed()
		{
			// Cycles ALL_MODES to CTF to PTK and back to ALL_MODES.
			SetMode((ModeStatFilter)((1 + (int)_modeFilter) % 3));
			if (Visible)
				LoadItems();
		}

		public void HeroesPressed()
		{
			// Steps through ids until SetHero accepts one, skipping ids no hero has. For example,
			// with heroes of ClassId 1 and 3, pressing from 1 rejects 2 and selects 3, and
			// pressing from 3 gives 4 % 4 = 0. The loop ends because 0 is always accepted.
			while (!SetHero((++_heroFilter) % (_maxHeroId + 1)))
			{
			}
			
			if (Visible)
				LoadItems();

		}

		private void SetMode(ModeStatFilter mode)
		{
			_modeFilter = mode;
			ModesText = Language.Get("STAT_FILTER_" + mode, "localization");
		}

		/// <summary>
		/// Returns false when no hero has the id: First throws, the catch swallows it and h stays
		/// null. Id 0 is always accepted and leaves _hero null.
		/// </summary>
		private bool SetHero(int heroId)
		{
			CharacterPublicInfoHolder h = null;

			if (heroId > 0)
			{
				try
				{
					h = _heroes.First(x => x.ClassId == heroId);
				}
				catch
				{
				}
				if (h == null)
					return false;
			}

			_heroFilter = heroId;
			_hero = h;

			HeroesText = heroId != 0 ? Language.Get("HERO_ID_" + heroId + "_FULLNAME", "localization").ToUpper() : Language.Get("STAT_FILTER_ALL_HEROES", "localization");
				
			return true;
		}

		/// <summary>
		/// All three collections are rebuilt on every call, whatever the mode filter.
		/// </summary>
		private void LoadItems()
		{
			_loadingBar.SetLoading(true, null);
			Items.Clear();
			PTKItems.Clear();
			CTFItems.Clear();
			AddStatsCommon();
			AddStatsPTK();
			AddStatsCTF();
			_loadingBar.SetLoading(false, null);
		}

		private void AddStatsCommon()
		{
			if (_modeFilter == ModeStatFilter.ALL_MODES)
				Items.Add(new ProfileStatItem("Total_Battles", SumOrOne("TotalBattles")));
			// The all-heroes playtime comes from the user's seconds. A single hero's lifetime is
			// divided by 3600000, treating it as milliseconds; for example, 7200000 gives 2 hrs.
			// int.Parse is safe here because in ALL_MODES SumOrOne returns a number.
			if (_heroFilter == 0 && _modeFilter == ModeStatFilter.ALL_MODES)
				Items.Add(new ProfileStatItem("Total_Playtime", UserStats.FloatFormat(_user.TotalPlayTimeS / 3600f), " hrs"));
			else if (_modeFilter == ModeStatFilter.ALL_MODES)
				Items.Add(new ProfileStatItem("Total_Lifetime", UserStats.FloatFormat(int.Parse(SumOrOne("TotalLifeTime")) / 3600000f), " hrs"));
			else
				Items.Add(new ProfileStatItem("Total_Lifetime", "---"));
			Items.Add(new ProfileStatItem("Kills", SumOrOne("Kills")));
			Items.Add(new ProfileStatItem("Double_Kills", "---"));
			Items.Add(new ProfileStatItem("Triple_Kills", "---"));
			Items.Add(new ProfileStatItem("First_Bloods", "---"));
			Items.Add(new ProfileStatItem("Deaths", SumOrOne("Deaths")));
			Items.Add(new ProfileStatItem("Assisted_Kills", SumOrOne("Assists")));
			Items.Add(new ProfileStatItem("Damage_Total", "---"));
			Items.Add(new ProfileStatItem("Healing_Total", "---"));
			// Selected-hero XP is read from that hero; all-heroes XP comes from the user entity.
			if (_heroFilter > 0)
				Items.Add(new ProfileStatItem("Total_XP", SumOrOne("XP")));
			if (_heroFilter == 0)
			{
				Items.Add(new ProfileStatItem("Total_XP", _modeFilter == ModeStatFilter.ALL_MODES ? _user.XP.ToString() : "---"));
				Items.Add(new ProfileStatItem("Loot_Picked_Up", SumOrOne("TotalItemsCollected")));
				if (_modeFilter == ModeStatFilter.ALL_MODES)
					Items.Add(new ProfileStatItem("Friends_Count", _networkManager.Client.MasterService.FriendService.Friends.Count.ToString()));
				Items.Add(new ProfileStatItem("Gems_Earned", _modeFilter == ModeStatFilter.ALL_MODES ? _user.TotalEarnedGold.ToString() : "---"));
				Items.Add(new ProfileStatItem("Coins_Earned", _modeFilter == ModeStatFilter.ALL_MODES ? _user.TotalEarnedCoins.ToString() : "---"));
			}
			Items.Add(new ProfileStatItem("Revenges", "---"));
			Items.Add(new ProfileStatItem("Dominations", "---"));
			Items.Add(new ProfileStatItem("Nemesis", "---"));
			Items.Add(new ProfileStatItem("Highest_Kill_Streak", "---"));

			// Adds one lifetime row per hero, only in the all-heroes view.
			if (_heroFilter == 0)
				foreach (var h in _heroes)
				{
					Items.Add(new ProfileStatItem("HERO_ID_" + h.ClassId + "_FULLNAME", (_modeFilter == ModeStatFilter.ALL_MODES ? UserStats.FloatFormat(h.TotalLifeTime / 3600000f) + " hrs" : "---")));
				}
		}

		private void AddStatsCTF()
		{
			CTFItems.Add(new ProfileStatItem("CTF_Battles", "---"));
			CTFItems.Add(new ProfileStatItem("Flags_Picked", "---"));
			CTFItems.Add(new ProfileStatItem("Flags_Defended", "---"));
			CTFItems.Add(new ProfileStatItem("Flags_Assaulted", "---"));
			CTFItems.Add(new ProfileStatItem("Flag_Carried_Distance", "---"));
			// These two counts are summed in every mode because SumOrOne exempts their names from
			// the mode check.
			CTFItems.Add(new ProfileStatItem("Flags_Captured", SumOrOne("TotalFlagsDelivered")));
			CTFItems.Add(new ProfileStatItem("Flags_Returned", SumOrOne("TotalFlagsReturned")));
		}

		private void AddStatsPTK()
		{
			PTKItems.Add(new ProfileStatItem("PTK_Battles", "---"));
			PTKItems.Add(new ProfileStatItem("Kings_Killed", "---"));
			PTKItems.Add(new ProfileStatItem("Battles_As_King", "---"));
			PTKItems.Add(new ProfileStatItem("PTK_Secluded_PTS", "---"));
			PTKItems.Add(new ProfileStatItem("Bodyguard_Time", "---"));
		}

		/// <summary>
		/// The property must exist as an int on each hero's public info, otherwise GetProperty
		/// returns null and the call throws. For example, with all heroes selected and Kills of 5
		/// and 7, it returns "12". _hero is set whenever _heroFilter is above 0.
		/// </summary>
		private string SumOrOne(string propertyName)
		{
			int x = 0;
			if (_modeFilter == ModeStatFilter.ALL_MODES || propertyName.Equals("TotalFlagsDelivered") || propertyName.Equals("TotalFlagsReturned"))
			{
				if (_heroFilter == 0)
				{
					for (int i = 0; i < _heroes.Length; i++)
					{
						x += (int)_heroes[i].GetType().GetProperty(propertyName, typeof(int)).GetValue(_heroes[i], null);
					}

				}
				else
				{
					x = (int)_hero.GetType().GetProperty(propertyName, typeof(int)).GetValue(_hero, null);

				}
			}
			else
			{
				return "---";
			}
			
			return x.ToString();
		}

		/// <summary>
		/// Removes the subscription made in the constructor.
		/// </summary>
		public void Dispose()
		{
			VisibleProperty.OnChange -= OnVisibleChange;
		}

		public Property<bool> VisibleProperty
		{
			get { return _privateVisibleProperty; }
		}

		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value, false, null); }
		}

		public Collection<ProfileStatItem> Items
		{
			get { return _privateItems; }
		}

		public Collection<ProfileStatItem> PTKItems
		{
			get { return _privatePTKItems; }
		}

		public Collection<ProfileStatItem> CTFItems
		{
			get { return _privateCTFItems; }
		}

		public Property<string> ModesTextProperty
		{
			get { return _privateModesTextProperty; }
		}

		public string ModesText
		{
			get { return ModesTextProperty.GetValue(); }
			set { ModesTextProperty.SetValue(value, false, null); }
		}

		public Property<string> HeroesTextProperty
		{
			get { return _privateHeroesTextProperty; }
		}

		public string HeroesText
		{
			get { return HeroesTextProperty.GetValue(); }
			set { HeroesTextProperty.SetValue(value, false, null); }
		}
	}
}
