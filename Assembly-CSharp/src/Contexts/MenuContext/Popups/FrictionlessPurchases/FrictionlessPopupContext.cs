/*
 * Drives a popup shown when the player lacks the currency for a purchase, filling its bindable
 * texts and its two content sub-contexts and reporting the player's choice. The caller picks one
 * of three Show overloads. Each one resets Title, Description and Help through GetString, picks
 * which of CoinsContent and ChestContent is visible, and sets Converting and GemPackage. Each
 * returns this, so a subscription can be chained. Cancel and Buy push false or true through one
 * shared Subject to every observer attached via Subscribe, and Hide only closes the popup.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.InGame;
using Ninject;
using UniRx;
using UnityClient.Store;
using QuaneRel.Client.Store;

namespace Contexts.MenuContext.Popups.FrictionlessPurchases
{
    public class FrictionlessPopupContext : Context, IObservable<Boolean>
    {
        private const String LOC = "localization";
        private const String NOT_ENOUGH_CURRENCY = "NOT_ENOUGH_CURRENCY";
        private const String NOT_ENOUGH_COMPLETE = "NOT_ENOUGH_COMPLETE";
        private const String NOT_ENOUGH_HELP = "NOT_ENOUGH_HELP";
        private const String NOT_ENOUGH_BUTTON = "NOT_ENOUGH_BUTTON";
        private const String STORE_COINS = "STORE_COINS";
        private const String STORE_GEMS = "STORE_GEMS";

        /// <summary>
        /// Result stream handed out by Subscribe; it is never completed here, so observers stay
        /// attached across repeated Show calls until they dispose their own subscription.
        /// </summary>
        private readonly Subject<Boolean> _resultProperty = new Subject<Boolean>(); 

        [Inject]
        public FrictionlessCoinsContent CoinsContent { get; set; }

        [Inject]
        public FrictionChestContentContext ChestContent { get; set; }

        #region Methods

        public FrictionlessPopupContext()
        {
        }

        /// <summary>
        /// Chest variant: all three texts use the default Gold currency, so GetString inserts the
        /// lowercased STORE_GEMS string. The button label fills the NOT_ENOUGH_BUTTON template with
        /// the product's Amount as {0}, CurrencyCode as {1} and Price as {2}.
        /// </summary>
        public FrictionlessPopupContext Show(UserChest chest, IIapProduct iapProduct)
        {
            Title = GetString(NOT_ENOUGH_CURRENCY);
            Description = GetString(NOT_ENOUGH_COMPLETE);
            Help = GetString(NOT_ENOUGH_HELP);
            CoinsContent.Visible = false;
            ChestContent.Configure(chest.ChestType.Name, chest.Id, chest.ChestType.Id);
            ChestContent.Visible = true;
            Visible = true;
            Converting = false;

            GemPackage = String.Format(Language.Get(NOT_ENOUGH_BUTTON, LOC), iapProduct.Amount, iapProduct.CurrencyCode, iapProduct.Price);

            return this;
        }

        /// <summary>
        /// Store-pack variant with an IAP product: both sub-contexts are hidden first, so only the
        /// branch chosen by StoreItemType turns one back on.
        /// </summary>
        public FrictionlessPopupContext Show(StorePackageCombined pack, IIapProduct iapProduct)
        {
            Title = GetString(NOT_ENOUGH_CURRENCY);
            Description = GetString(NOT_ENOUGH_COMPLETE);
            Help = GetString(NOT_ENOUGH_HELP);
            CoinsContent.Visible = false;
            ChestContent.Visible = false;
            // Cards switch only the title's currency word to coins; Description and Help keep the
            // gems wording set above. The talent content gets the pack's own Price.
            if (pack.StoreItemType == StoreItemType.Cards)
            {
                Title = GetString(NOT_ENOUGH_CURRENCY, Currency.Coin);
                CoinsContent.ConfigureTalent(pack.AmountOfItemsInPack, pack.Price, Currency.Gold, pack.ItemId, pack.SubTypeId);
                CoinsContent.Visible = true;
            }
            else if (pack.StoreItemType == StoreItemType.Chests)
            {
                ChestContent.Configure(pack.NameDisplayed, pack.ItemId, pack.SubTypeId);
                ChestContent.Visible = true;
            }
            else
            {
                // Every other item type is shown as a coins package, passing the IAP product's
                // Amount where the Cards branch passes pack.Price.
                CoinsContent.ConfigureCoins(pack.NameDisplayed, pack.AmountOfItemsInPack, iapProduct.Amount, Currency.Gold);
                CoinsContent.Visible = true;
            }
            
            Visible = true;
            Converting = false;
            
            GemPackage = String.Format(Language.Get(NOT_ENOUGH_BUTTON, LOC), iapProduct.Amount, iapProduct.CurrencyCode, iapProduct.Price);

            return this;
        }

        /// <summary>
        /// Conversion variant with no IAP product: all three texts name coins, and Converting is
        /// true, unlike in the other two overloads. GemPackage and CoinsPackage hold the raw
        /// numbers as text, so a pack of 500 priced 20 gives "20" and "500".
        /// </summary>
        public FrictionlessPopupContext Show(StorePackageCombined pack)
        {
            Title = GetString(NOT_ENOUGH_CURRENCY, Currency.Coin);
            Description = GetString(NOT_ENOUGH_COMPLETE, Currency.Coin);
            Help = GetString(NOT_ENOUGH_HELP, Currency.Coin);
            
            CoinsContent.ConfigureCoins(pack.NameDisplayed, pack.AmountOfItemsInPack, pack.Price, Currency.Gold);

            GemPackage = pack.Price.ToString();
            CoinsPackage = pack.AmountOfItemsInPack.ToString();
            Converting = true;
            ChestContent.Visible = false;
            CoinsContent.Visible = true;
            Visible = true;
            CoinsContent.EnoughCurrency = true;

            return this;
        }

        /// <summary>
        /// Fills the {0} of the localized template with the lowercased currency name. Coin selects
        /// STORE_COINS; any other value, including the Gold default, selects STORE_GEMS.
        /// </summary>
        private string GetString(string key, Currency currency = Currency.Gold)
        {
            var text = Language.Get(key, LOC);
            var currencyStr = currency == Currency.Coin ? Language.Get(STORE_COINS, LOC) : Language.Get(STORE_GEMS, LOC);
            return string.Format(text, currencyStr.ToLower());
        }

        /// <summary>
        /// Hides before notifying, so observers already see the popup closed when they receive
        /// false.
        /// </summary>
        public void Cancel()
        {
            Visible = false;
            _resultProperty.OnNext(false);
        }
        
        /// <summary>
        /// Emits true without touching Visible; the popup stays open until Hide is called.
        /// </summary>
        public void Buy()
        {
            _resultProperty.OnNext(true);
        }

        /// <summary>
        /// Closes the popup without notifying observers, unlike Cancel.
        /// </summary>
        public void Hide()
        {
            Visible = false;
        }

        public IDisposable Subscribe(IObserver<Boolean> observer)
        {
            return _resultProperty.Subscribe(observer);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each value below lives in an EZData Property, and its plain accessor reads and writes
        /// through GetValue/SetValue, so values set by the Show overloads reach whatever listens on
        /// the matching Property accessor.
        /// </summary>
        private readonly Property<String> _privateTitleProperty = new Property<String>();
        public Property<String> TitleProperty
        {
            get { return _privateTitleProperty; }
        }

        public String Title
        {
            get { return TitleProperty.GetValue(); }
            set { TitleProperty.SetValue(value); }
        }

        private readonly Property<String> _privateDescriptionProperty = new Property<String>();
        public Property<String> DescriptionProperty
        {
            get { return _privateDescriptionProperty; }
        }

        public String Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        private readonly Property<String> _privateHelpProperty = new Property<String>();
        public Property<String> HelpProperty
        {
            get { return _privateHelpProperty; }
        }

        public String Help
        {
            get { return HelpProperty.GetValue(); }
            set { HelpProperty.SetValue(value); }
        }

        private readonly Property<Boolean> _privateVisibleProperty = new Property<Boolean>();
        public Property<Boolean> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public Boolean Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        private readonly Property<String> _privateGemPackageProperty = new Property<String>();
        public Property<String> GemPackageProperty
        {
            get { return _privateGemPackageProperty; }
        }

        public String GemPackage
        {
            get { return GemPackageProperty.GetValue(); }
            set { GemPackageProperty.SetValue(value); }
        }

        private readonly Property<String> _privateCoinsPackageProperty = new Property<String>();
        public Property<String> CoinsPackageProperty
        {
            get { return _privateCoinsPackageProperty; }
        }

        public String CoinsPackage
        {
            get { return CoinsPackageProperty.GetValue(); }
            set { CoinsPackageProperty.SetValue(value); }
        }

        /// <summary>
        /// True only after the conversion Show overload; both IAP overloads clear it.
        /// </summary>
        private readonly Property<Boolean> _privateConvertingProperty = new Property<Boolean>();
        public Property<Boolean> ConvertingProperty
        {
            get { return _privateConvertingProperty; }
        }

        public Boolean Converting
        {
            get { return ConvertingProperty.GetValue(); }
            set { ConvertingProperty.SetValue(value); }
        }

        #endregion
    }
}
