/*
 * Builds the bindable row for one player on the match result screen from a StatsEntry. The
 * constructor fills every displayed value once. It looks up the flag sprite by lowercased country
 * in the "flags" sheet and the class icon and name in the client's static class data. Vote and
 * AddFriend only toggle button visibility: voting hides the vote button and reveals add-friend,
 * and add-friend then hides itself. Neither method sends anything over the network.
 */
using System;
using EZData;
using QuaneRel;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient;
using UnityEngine;

namespace UI.Menu.MatchResult
{
	public class ResultPlayerInfoContext : Context
	{
		readonly Property<string> _privateNicknameProperty = new Property<string>();
		readonly Property<Sprite> _privateFlagProperty = new Property<Sprite>();
		readonly Property<string> _privateClassNameProperty = new Property<string>();
		readonly Property<string> _privateClassIconProperty = new Property<string>();
		readonly Property<int> _privateClassLevelProperty = new Property<int>();
		readonly Property<int> _privateKillsProperty = new Property<int>();
		readonly Property<int> _privateDeathsProperty = new Property<int>();
		readonly Property<int> _privateXpProperty = new Property<int>();
		readonly Property<int> _privateReputationProperty = new Property<int>();
		readonly Property<string> _privateRoleProperty = new Property<string>();
		readonly Property<bool> _privateVoteVisibleProperty = new Property<bool>();
		readonly Property<bool> _privateAddFriendVisibleProperty = new Property<bool>();

		readonly INetworkManager _networkManager;
		/// <summary>
		/// Read only during construction.
		/// </summary>
		readonly StatsEntry _stats;

		public ResultPlayerInfoContext(INetworkManager networkManager, StatsEntry stats)
		{
			_stats = stats;
			_networkManager = networkManager;

			// Country is lowercased to form the sprite name, so a null Country would throw here.
			Flag = SpriteSheetRepository.Instance.GetSpriteByName(stats.Country.ToLower(), "flags");

			Nickname = _stats.Nick;
			Kills = _stats.Kills;
			Deaths = _stats.Deaths;
			Xp = _stats.UserXP;
			// ClassLevel, Reputation and Role are fixed values and do not come from the stats
			// entry.
			ClassLevel = 1;
			Reputation = 1;
			Role = "Agressor";

			// The class is looked up by the stats ClassId. As in the lobby slot, the icon name is
			// the class id as text.
			CharacterClass characterClass = _networkManager.Client.StaticData.Classes[_stats.ClassId];
			ClassIcon = characterClass.Id.ToString();
			ClassName = characterClass.Name;

			// Voting is offered on every row except the local user's own.
			VoteVisible = _networkManager.Client.User.DbEntity.Id != _stats.UserId;
			AddFriendVisible = false;
		}

		/// <summary>
		/// A one-way switch: nothing here turns the vote button back on.
		/// </summary>
		public void Vote()
		{
			VoteVisible = false;
			AddFriendVisible = true;
		}

		public void AddFriend()
		{
			AddFriendVisible = false;
		}

		/// <summary>
		/// Each value follows one pattern: a Property&lt;T&gt; exposed for UI binding, plus a plain
		/// property that reads and writes it.
		/// </summary>
		public Property<string> NicknameProperty
		{
			get { return _privateNicknameProperty; }
		}

		public string Nickname
		{
			get { return NicknameProperty.GetValue(); }
			set { NicknameProperty.SetValue(value); }
		}

		public Property<Sprite> FlagProperty
		{
			get { return _privateFlagProperty; }
		}

		public Sprite Flag
		{
			get { return FlagProperty.GetValue(); }
			set { FlagProperty.SetValue(value); }
		}

		public Property<string> ClassNameProperty
		{
			get { return _privateClassNameProperty; }
		}

		public string ClassName
		{
			get { return ClassNameProperty.GetValue(); }
			set { ClassNameProperty.SetValue(value); }
		}

		public Property<string> ClassIconProperty
		{
			get { return _privateClassIconProperty; }
		}

		public string ClassIcon
		{
			get { return ClassIconProperty.GetValue(); }
			set { ClassIconProperty.SetValue(value); }
		}

		public Property<int> ClassLevelProperty
		{
			get { return _privateClassLevelProperty; }
		}

		public int ClassLevel
		{
			get { return ClassLevelProperty.GetValue(); }
			set { ClassLevelProperty.SetValue(value); }
		}

		public Property<int> KillsProperty
		{
			get { return _privateKillsProperty; }
		}

		public int Kills
		{
			get { return KillsProperty.GetValue(); }
			set { KillsProperty.SetValue(value); }
		}

		public Property<int> DeathsProperty
		{
			get { return _privateDeathsProperty; }
		}

		public int Deaths
		{
			get { return DeathsProperty.GetValue(); }
			set { DeathsProperty.SetValue(value); }
		}

		public Property<int> XpProperty
		{
			get { return _privateXpProperty; }
		}

		public int Xp
		{
			get { return XpProperty.GetValue(); }
			set { XpProperty.SetValue(value); }
		}

		public Property<int> ReputationProperty
		{
			get { return _privateReputationProperty; }
		}

		public int Reputation
		{
			get { return ReputationProperty.GetValue(); }
			set { ReputationProperty.SetValue(value); }
		}

		public Property<string> RoleProperty
		{
			get { return _privateRoleProperty; }
		}

		public string Role
		{
			get { return RoleProperty.GetValue(); }
			set { RoleProperty.SetValue(value); }
		}

		public Property<bool> VoteVisibleProperty
		{
			get { return _privateVoteVisibleProperty; }
		}

		public bool VoteVisible
		{
			get { return VoteVisibleProperty.GetValue(); }
			set { VoteVisibleProperty.SetValue(value); }
		}

		public Property<bool> AddFriendVisibleProperty
		{
			get { return _privateAddFriendVisibleProperty; }
		}

		public bool AddFriendVisible
		{
			get { return AddFriendVisibleProperty.GetValue(); }
			set { AddFriendVisibleProperty.SetValue(value); }
		}
	}
}
