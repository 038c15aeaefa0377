using System.Collections.Generic;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient;

namespace QuaneRel.Utils
{
    /// <summary>
    /// Turns a static reward into what the menus show of it: collected popup lines, reward card
    /// fields and sprite names.
    /// </summary>
    public class RewardParser
    {
        private readonly INetworkManager _networkManager;

        public RewardParser(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// One line per thing the reward grants; coins and gold only withCurrency (when they are
        /// not shown elsewhere).
        /// </summary>
        public CollectedItemInfo[] Parse(Reward reward, bool withCurrency)
        {
            var items = new List<CollectedItemInfo>();
            if (reward == null)
            {
                return items.ToArray();
            }
            if (withCurrency && reward.Coins > 0)
            {
                items.Add(new CollectedItemInfo(CollectedPopup.Item.Gold, null, "+ " + reward.Coins));
            }
            if (withCurrency && reward.Gold > 0)
            {
                items.Add(new CollectedItemInfo(CollectedPopup.Item.Crystals, null, "+ " + reward.Gold));
            }
            if (reward.TournamentGoblet)
            {
                items.Add(new CollectedItemInfo(CollectedPopup.Item.Goblet, null, "Goblet"));
            }
            if (reward.AbilityId > 0)
            {
                var title = GetAbilityNameById(reward.AbilityId);
                if (reward.SomeAbilityBonusUsages > 0)
                {
                    title += " x" + reward.SomeAbilityBonusUsages;
                }
                items.Add(new CollectedItemInfo(CollectedPopup.Item.Ability,
                    GetSpriteBase(CollectedPopup.Item.Ability) + GetClassNameByAbilityId(reward.AbilityId).ToLower(), title));
            }
            if (reward.NextCharacterUnlock)
            {
                // The next hero is the class after the ones the player owns.
                CharacterClass next;
                _networkManager.Client.StaticData.Classes.TryGetValue(_networkManager.Client.User.DbEntity.Characters.Count + 1, out next);
                items.Add(new CollectedItemInfo(CollectedPopup.Item.NextHero,
                    next == null ? null : GetSpriteBase(CollectedPopup.Item.NextHero) + next.Name.ToLower(), "Next hero"));
            }
            if (reward.UnlockClassId > 0)
            {
                var characterClass = _networkManager.Client.StaticData.Classes[reward.UnlockClassId.Value];
                items.Add(new CollectedItemInfo(CollectedPopup.Item.CharacterUnlock,
                    GetSpriteBase(CollectedPopup.Item.CharacterUnlock) + characterClass.Name.ToLower(), characterClass.Name));
            }
            if (reward.AbilityBonusSlotTime > 0)
            {
                items.Add(new CollectedItemInfo(CollectedPopup.Item.Slot, null, reward.AbilityBonusSlotTime.ToString()));
            }
            if (reward.BonusRefill)
            {
                items.Add(new CollectedItemInfo(CollectedPopup.Item.Refill, null, "Refill"));
            }
            if (reward.DaysOfVip > 0)
            {
                items.Add(new CollectedItemInfo(CollectedPopup.Item.VIP, null, "+ " + reward.DaysOfVip));
            }
            return items.ToArray();
        }

        /// <summary>
        /// Shows on the card the coins or crystals it gives, else its chest, else the first thing
        /// its reward grants.
        /// </summary>
        public void Parse(IRewardView view)
        {
            string text = null;
            if (view.Coins != null)
            {
                SetCurrency(view, CollectedPopup.Item.Gold, view.Coins.Value);
                text = view.Coins.Value + " coins";
            }
            else if (view.Crystals != null)
            {
                SetCurrency(view, CollectedPopup.Item.Crystals, view.Crystals.Value);
                text = view.Crystals.Value + " crystals";
            }

            if (view.Chest != null)
            {
                view.RewardSprite = view.Chest;
                text = text == null ? "Chest" : text + " and a chest";
            }
            else if (text == null)
            {
                var items = Parse(view.Reward, true);
                if (items.Length > 0)
                {
                    view.RewardSprite = items[0].Icon;
                    text = items[0].Text;
                }
            }

            if (text != null)
            {
                view.Name = text;
                view.Description = text + "\n";
            }
        }

        /// <summary>
        /// Coins are drawn as gold, gold as crystals; ability and hero sprites end in the class
        /// name.
        /// </summary>
        public static string GetSpriteBase(CollectedPopup.Item item)
        {
            switch (item)
            {
                case CollectedPopup.Item.Gold:
                    return "bonus_gold";
                case CollectedPopup.Item.Crystals:
                    return "bonus_crystals";
                case CollectedPopup.Item.Goblet:
                    return "bonus_goblet";
                case CollectedPopup.Item.Ability:
                    return "bonus_ability_";
                case CollectedPopup.Item.NextHero:
                case CollectedPopup.Item.CharacterUnlock:
                    return "bonus_hero_";
                case CollectedPopup.Item.Slot:
                    return "bonus_slot";
                case CollectedPopup.Item.Refill:
                    return "bonus_refill";
                default:
                    return "bonus_vip";
            }
        }

        /// <summary>
        /// The chest sprite of a day of the daily bonus cycle.
        /// </summary>
        public static string GetChestByDay(int day)
        {
            return "bonus_chest_day" + day;
        }

        public static string GetAbilityNameById(int abilityId)
        {
            return NetworkManager.Instance.Client.StaticData.Abilities[abilityId].DbEntity.Name;
        }

        public static string GetClassNameByAbilityId(int abilityId)
        {
            return NetworkManager.Instance.Client.StaticData.Abilities[abilityId].DbEntity.Class.Name;
        }

        private static void SetCurrency(IRewardView view, CollectedPopup.Item item, int value)
        {
            view.RewardValue = value;
            view.RewardSprite = GetSpriteBase(item);
            view.CurrencySprite = GetSpriteBase(item);
            view.CurrencyVisible = value != 0;
        }
    }
}
