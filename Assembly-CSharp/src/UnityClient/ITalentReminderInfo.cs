/*
 * Read-only talent reminder state. It offers a reactive count of cards ready to upgrade and
 * reactive flags for newly unlocked talents on the current or other heroes. It also lists the
 * current hero's unlocked talents and those ready to upgrade.
 */
using System.Collections.Generic;
using UniRx;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Common;

namespace UnityClient
{
    public interface ITalentReminderInfo
    {
        IReadOnlyReactiveProperty<int> ReadyToUpgradeCardCounter { get; }

        IReadOnlyReactiveProperty<bool> CurrentHeroHasNewUnlockedTalent { get; }

        IReadOnlyReactiveProperty<bool> OtherHeroHasNewUnlockedTalent { get; }

        List<int> CurrentHeroUnlockedTalentList { get; }

        List<int> CurrentHeroReadyToUpgradeTalentList { get; }      
    }
}
