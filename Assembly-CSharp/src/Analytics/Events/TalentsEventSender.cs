/*
 * Sends talent analytics: an upgrade with its new level, an unlock with the player's tier, and a
 * use in battle with the hero, level and tier. Each message names the talent through
 * GetTalentDescription and goes out through OnNext.
 */
using System.Collections;
using Ninject;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UniRx;

namespace Analytics.Events
{
    internal class TalentsEventSender : AnalyticsEventSender, ITalentsEvent
    {
        private const string TALENT_NAME = "talentName";

        private const string UPGRADE_LEVEL_NEW = "upgradeLevelNew";

        private const string UPGRADE_LEVEL_CURRENT = "upgradeLevelCurrent";

        public const string TALENT_UPGRADE = "talentUpgrade";

        public const string TALENT_UNLOCKED = "talentUnlocked";

        public const string TALENT_USEIN_BATTLE = "talentUseInBattle";

        public TalentsEventSender(IKernel kernel) : base(kernel)
        {
        }

        public void TalentUpgrade(UserAbility talent)
        {
            var message = MessageTemplate(TALENT_UPGRADE);
            message.ParamValue = GetTalentDescription(talent);
            // The reported level is the one after the upgrade, so a talent at level 2 reports 3.
            message.VariableValue = talent.UpgradeLevel + 1;
            OnNext(message);
        }

        public void TalentUnlocked(Ability talent)
        {
            var message = MessageTemplate(TALENT_UNLOCKED);
            message.ParamValue = GetTalentDescription(talent);
            message.VariableValue = PlayerTier;
            OnNext(message);
        }

        public void TalentUseInBattle(UserAbility talent)
        {
            var message = MessageTemplate(TALENT_USEIN_BATTLE);
            // Here the hero goes in ParamName and the talent in ParamValue. The level reported is
            // the current one, not the next.
            message.ParamName = HeroValue;
            message.ParamValue = GetTalentDescription(talent);
            message.VariableValue = new Hashtable {
                {UPGRADE_LEVEL_CURRENT, talent.UpgradeLevel},
                {PLAYER_TIER,PlayerTier}
            };
            OnNext(message);
        }
    }
}
