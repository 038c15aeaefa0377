/*
 * Tracks, for each hero the user owns, which talents can be unlocked or upgraded, and exposes the
 * result as reactive properties and an event for badges. PrepareHeroTalentInfoList must run first;
 * until it does, both update methods return at once. UpdateDataForCurrentUser refreshes the
 * current hero, pushes its counter and flag, and raises OnHeroUnlockTalentUpdated.
 * UpdateDataForAllUserWithoutCurrent refreshes the remaining heroes and sets the other-hero flag.
 * OnHeroSelected only changes which entry counts as current. The constructor registers the
 * instance with Ioc, and Dispose unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IoC;
using QuaneRel.Talents;
using QuaneRel.Utils;
using UniRx;

namespace UnityClient
{
	/// <summary>
	/// Classes encapsulate logic of the counting of new unlocked talents or unlocked talent cards
	/// </summary>
	public class BadgeCounterReminder : ITalentReminderInfo, ITalentReminderControll, ITalentReminderEvent, IDisposable
	{
		readonly TalentService _talentService;
		readonly INetworkManager _networkManager;
		readonly List<HeroUnlockedTalentInfo> _heroTalentInfoList;
		/// <summary>
		/// These are set with SetValueAndForceNotify, so subscribers are notified on every refresh
		/// even when the value is unchanged.
		/// </summary>
		readonly IntReactiveProperty _readyToUpgradeCardCounter = new IntReactiveProperty();
		readonly BoolReactiveProperty _currentHeroHasNewUnlockedTalent = new BoolReactiveProperty();
		readonly BoolReactiveProperty _otherHeroHasNewUnlockedTalent = new BoolReactiveProperty();
		
		bool _isInitialized;
		HeroUnlockedTalentInfo _currentUser;

		public BadgeCounterReminder(TalentService talentService, INetworkManager networkManager)
		{
			_talentService = talentService;
			_networkManager = networkManager;
			_heroTalentInfoList = new List<HeroUnlockedTalentInfo>();

			Ioc.Register(this);
		}

		#region ITalentReminderInfo implementation

		public IReadOnlyReactiveProperty<int> ReadyToUpgradeCardCounter { get { return _readyToUpgradeCardCounter; } }
		public IReadOnlyReactiveProperty<bool> CurrentHeroHasNewUnlockedTalent { get { return _currentHeroHasNewUnlockedTalent; } }
		public IReadOnlyReactiveProperty<bool> OtherHeroHasNewUnlockedTalent { get { return _otherHeroHasNewUnlockedTalent; } }

		#endregion


		#region ITalentReminderEvent implementation

		public event Action<List<int>, int> OnHeroUnlockTalentUpdated;
		/// <summary>
		/// Null until PrepareHeroTalentInfoList has matched a current hero; the list itself stays
		/// null until that hero has been checked.
		/// </summary>
		public List<int> CurrentHeroUnlockedTalentList { get { return _currentUser == null ? null : _currentUser.GetUnlockedTalentList(); } }
		public List<int> CurrentHeroReadyToUpgradeTalentList { get { return _currentUser == null ? null : _currentUser.GetReadyToUpgradeTalentList(); } }
	

		#endregion

		#region IDisposable implementation

		public void Dispose()
		{
			Ioc.Unregister<BadgeCounterReminder>();
		}

		#endregion

		#region ITalentReminderControll implementation

		public void PrepareHeroTalentInfoList()
		{
			// The list is built once, so characters added after the first call never get an entry.
			if (_isInitialized)
				return;

			var characters = _networkManager.Client.User.DbEntity.Characters;
			var currentCharacter = _networkManager.Client.User.DbEntity.SelectedCharacter;
			foreach (var character in characters)
			{
				var heroId = character.PublicInfo.ClassId;
                var heroInfo = HeroUnlockedTalentInfo.Create(heroId, _talentService);
                // The entry whose class id equals the selected character's becomes current.
                // Entries are compared by reference elsewhere, so this exact instance is the one
                // skipped.
                if (currentCharacter.PublicInfo.ClassId == character.PublicInfo.ClassId)
                    _currentUser = heroInfo;
				_heroTalentInfoList.Add(heroInfo);
			}

			_isInitialized = true;
		}

		public void UpdateDataForCurrentUser()
		{
			if (!_isInitialized)
				return;

			_currentUser.CheckForTalentsUpgrade();
			_currentUser.CheckTalentUnlocked();
			CheckCurrentUserReminder();
			RaiseUpdateUnlockTalentEvent();
		}

		public void UpdateDataForAllUserWithoutCurrent()
		{
			if (!_isInitialized)
				return;
			
			foreach (var heroInfo in _heroTalentInfoList)
			{
				// Reference comparison: only the one instance held as current is skipped.
				if (_currentUser == heroInfo)
					continue;

				heroInfo.CheckForTalentsUpgrade();
				heroInfo.CheckTalentUnlocked();
			}

			CheckOtherUserReminder();
		}

		public void OnHeroSelected()
		{
			var id = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId;
			var heroTalentInfo = GetHeroTalentInfoByHeroClassId(id);
            // If the selected class has no entry, the previous current hero is kept.
            if (heroTalentInfo != null)
                _currentUser = heroTalentInfo;
        }

		#endregion

		void CheckCurrentUserReminder()
		{
			_readyToUpgradeCardCounter.SetValueAndForceNotify(_currentUser.ReadyToUpgradeTalentsCounter);
			_currentHeroHasNewUnlockedTalent.SetValueAndForceNotify(_currentUser.IsAnyTalentUnlocked);
		}

		void CheckOtherUserReminder()
		{
			// True if any hero other than the current one has an unlockable talent; false when
			// there are no other heroes.
			var anyTalentUnlocked = _heroTalentInfoList.Where(heroTalentInfo => _currentUser != heroTalentInfo)
				.Any(heroTalentInfo => heroTalentInfo.IsAnyTalentUnlocked);
			_otherHeroHasNewUnlockedTalent.SetValueAndForceNotify(anyTalentUnlocked);
		}

		void RaiseUpdateUnlockTalentEvent()
		{
			// With no subscribers, the id list is not built.
			if (OnHeroUnlockTalentUpdated == null)
				return;
			
			// The current hero is included too. For example, with heroes 1, 2 and 3, where 1 and 3
			// have unlockable talents and 2 is current, subscribers receive ([1, 3], 2).
			var heroIdList = _heroTalentInfoList.Where(heroTalentInfo => heroTalentInfo.IsAnyTalentUnlocked)
				.Select(heroTalentInfo => heroTalentInfo.HeroId).ToList();
			OnHeroUnlockTalentUpdated(heroIdList, _currentUser.HeroId);
		}

		HeroUnlockedTalentInfo GetHeroTalentInfoByHeroClassId(int heroClassId)
		{
			// Returns the first entry with that class id, or null if there is none.
			return _heroTalentInfoList.Find(hero => hero.HeroId == heroClassId);
		}
    }
}
