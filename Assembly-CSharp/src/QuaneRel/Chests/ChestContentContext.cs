/*
 * Builds the reward lists shown for a chest: one talent card entry per chest ability, plus a coin
 * entry when the chest holds coins. Configure clears both collections first, so calling it again
 * for another chest replaces the lists rather than appending to them.
 */
namespace QuaneRel.Chests
{
    using System;
    using EZData;
    using InGame;
    using Talents;
    using Db.Model.Entities;
    using Db.Model.Entities.Static;
    using UnityEngine;

    public class ChestContentContext : Context
    {
        private const int _TALENT_CARD_MAX = 11;

        private readonly TalentService _talentService;
        private readonly Collection<TalentCardRewardContext> _privateTalentCards = new Collection<TalentCardRewardContext>();
        public Collection<TalentCardRewardContext> TalentCards
        {
            get
            {
                return _privateTalentCards;
            }
        }

        private readonly Collection<CurrencyRewardContext> _privateCurrencyRewards = new Collection<CurrencyRewardContext>();
        public Collection<CurrencyRewardContext> CurrencyRewards
        {
            get
            {
                return _privateCurrencyRewards;
            }
        }
        
        /// <summary>
        /// Kept from the last Configure call and copied into the coin entry as the user's total.
        /// </summary>
        private int _totalUserCoins = 0;

        public ChestContentContext(TalentService talentService)
        {
            this._talentService = talentService;
        }

        public void Configure(UserChest chest, int totalUserCoins)
        {
            this._totalUserCoins = totalUserCoins;
            
             TalentCards.Clear();
             CurrencyRewards.Clear();

            SimpleLogger.Logger.Log<ChestContentContext>("Configure talents: " + chest.Abilities.Count);
            foreach (var chestAbility in chest.Abilities)
            {
                var ctx = new TalentCardRewardContext();
                ctx.Talent = new TalentContext();
                // AbilityId is nullable and read through Value, so an ability without an id throws
                // InvalidOperationException here.
                ctx.Talent.ConfigureUnlocked(this._talentService.GetTalentByAbilityId(chestAbility.AbilityId.Value),  this._talentService.GetAbilityById(chestAbility.AbilityId.Value)  );
                ctx.Amount = chestAbility.Cards;
                // Icon and Name are copied after ConfigureUnlocked, so they reflect the talent it
                // resolved.
                ctx.Icon = ctx.Talent.Icon;
                ctx.Name = ctx.Talent.Name;
                this.TalentCards.Add(ctx);
            }

            SimpleLogger.Logger.Log<ChestContentContext>("Configure coins: " + chest.Coins );
            //Add currency if any
            if (chest.Coins > 0)
            {
                // A chest with zero or negative Coins gets no currency entry, which leaves
                // CurrencyRewards empty.
                var ctx = new CurrencyRewardContext();
                ctx.Currency = Currency.Coin;
                ctx.Amount = chest.Coins;
                ctx.Name = "COINS";
                ctx.TotalAmount = this._totalUserCoins;
                // The coin icon is looked up by sprite name on each Configure call.
                ctx.Icon = SpriteSheetRepository.Instance.GetSpriteByName("icon_coin", "icon_coin", false, string.Empty);
                this.CurrencyRewards.Add(ctx);
            }
        }
    }
}
