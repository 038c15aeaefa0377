/*
 * Fills the popup content for either a talent-card offer or a plain coin pack. ConfigureTalent
 * looks the talent up by id through the injected TalentService, then configures the injected
 * Talent context and colours the description by rarity. ConfigureCoins loads the large gold icon
 * instead. Both set price, currency type and amount text, call the base Configure, and finish by
 * setting TalentVisible so the view shows only the matching layout. Ninject must have injected
 * both properties before ConfigureTalent runs.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.InGame;
using QuaneRel.Talents;
using Ninject;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Contexts.MenuContext.Popups.FrictionlessPurchases
{
    public class FrictionlessCoinsContent : FrictionlessPopupContentContext
    {
        private readonly EZData.Property<int> _privateCurrencyTypeProperty = new EZData.Property<int>();
        private readonly EZData.Property<string> _privateAmountProperty = new EZData.Property<string>();
        private readonly EZData.Property<int> _privatePriceProperty = new EZData.Property<int>();
        private readonly EZData.Property<bool> _privateTalentVisibleProperty = new EZData.Property<bool>();

        /// <summary>
        /// Both dependencies arrive by property injection, so they are null until the container has
        /// injected this object.
        /// </summary>
        [Inject]
        public TalentService TalentService { get; set; }
        [Inject]
        public TalentContext Talent { get; set; }

        /// <summary>
        /// The same id looks up both the player's UserAbility and the static Ability. subTypeId
        /// only selects the description colour through GetRarityColor.
        /// </summary>
        public void ConfigureTalent(int amount, int price, Currency currencyType, int id, int subTypeId)
        {
            UserAbility userAbility = TalentService.GetTalentByAbilityId(id);
            Ability ability = TalentService.GetAbilityById(id);

            Talent.ConfigureUnlocked(userAbility, ability);
            DescriptionColor = GetRarityColor(subTypeId);

            Price = price;
            // The Currency enum is stored as its int value so the view can bind it as a number.
            CurrencyType = (int)currencyType;
            // The suffix is chosen by amount != 1: 1 gives "1  card", while 0 and 3 take "cards".
            // The doubled space comes from the format's own space plus the space inside each
            // suffix.
            Amount = string.Format("{0} {1}", amount, amount != 1 ? " cards" : " card");

            // The talent's name becomes the popup name and its rarity name the description.
            Configure(ability.Name, ability.Rarity.Name);

            TalentVisible = true;
        }

        public void ConfigureCoins(string name, int amount, int price, Currency currencyType)
        {
            Price = price;
            CurrencyType = (int)currencyType;
            Amount = amount.ToString();
            // The sprite is loaded by name from Resources on every call.
            PackImage = (Sprite)Resources.Load("icon_gold_big", typeof(Sprite));

            // DescriptionColor is not set here, so it keeps whatever value an earlier
            // ConfigureTalent left.
            Configure(name, string.Empty);

            TalentVisible = false;
        }

        /// <summary>
        /// Each Property getter exposes the backing field for binding, and the paired property
        /// reads and writes through it.
        /// </summary>
        public EZData.Property<int> CurrencyTypeProperty
        {
            get { return _privateCurrencyTypeProperty; }
        }

        public int CurrencyType
        {
            get { return CurrencyTypeProperty.GetValue(); }
            set { CurrencyTypeProperty.SetValue(value); }
        }

        public EZData.Property<string> AmountProperty
        {
            get { return _privateAmountProperty; }
        }

        public string Amount
        {
            get { return AmountProperty.GetValue(); }
            set { AmountProperty.SetValue(value); }
        }

        public EZData.Property<int> PriceProperty
        {
            get { return _privatePriceProperty; }
        }

        public int Price
        {
            get { return PriceProperty.GetValue(); }
            set { PriceProperty.SetValue(value); }
        }

        public EZData.Property<bool> TalentVisibleProperty
        {
            get { return _privateTalentVisibleProperty; }
        }

        public bool TalentVisible
        {
            get { return TalentVisibleProperty.GetValue(); }
            set { TalentVisibleProperty.SetValue(value); }
        }
    }
}
