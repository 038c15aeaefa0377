/*
 * Caches, for one hero id, the talent ids that the talent service reports as unlockable and as
 * upgradable. Each list stays null until its Check method runs, so ReadyToUpgradeTalentsCounter
 * reads 0 and the getters return null before then. When no service is given, both checks do
 * nothing.
 */
using QuaneRel.Talents;
using System.Collections.Generic;

namespace UnityClient
{
	class HeroUnlockedTalentInfo
	{
		List<int> _unlockableTalents;
		List<int> _upgradableTalents;
		readonly IHeroTalentService _heroTalentService;

		public HeroUnlockedTalentInfo(int heroId, IHeroTalentService heroTalentService)
		{
			HeroId = heroId;
			_heroTalentService = heroTalentService;
		}

		public bool IsAnyTalentUnlocked { get; private set; }

		/// <summary>
		/// Returns 0 before CheckForTalentsUpgrade has stored a list.
		/// </summary>
		public int ReadyToUpgradeTalentsCounter { get { return _upgradableTalents == null ? 0 : _upgradableTalents.Count; }}

		public int HeroId;

		public void CheckTalentUnlocked()
		{
			if (_heroTalentService == null)
                return;
		    _unlockableTalents = _heroTalentService.CheckHeroTalentsForUnlock(HeroId);
            // For example, if the service returns [4, 7], IsAnyTalentUnlocked becomes true; an
            // empty list sets it false.
            IsAnyTalentUnlocked = _unlockableTalents.Count > 0;
        }

        public void CheckForTalentsUpgrade()
		{
            if (_heroTalentService != null)
			    _upgradableTalents = _heroTalentService.CheckHeroTalentsForUpgrade(HeroId);
		}

		public static HeroUnlockedTalentInfo Create(int heroId, IHeroTalentService heroTalentService)
		{
			return new HeroUnlockedTalentInfo(heroId, heroTalentService);
		}

		public override string ToString()
		{
			return string.Format("[HeroUnlockedTalentInfo: IsAnyTalentUnlockable={0}, ReadyToUpgradeTalentsCounter={1}, heroId={2}]", IsAnyTalentUnlocked, ReadyToUpgradeTalentsCounter, HeroId);
		}

		public List<int> GetUnlockedTalentList() {
			return _unlockableTalents;
		}

		public List<int> GetReadyToUpgradeTalentList() {
			return _upgradableTalents;
		}
	}
}
