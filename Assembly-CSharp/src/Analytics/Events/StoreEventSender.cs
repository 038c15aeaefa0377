/*
 * Reports economy analytics: changes to coins, gems and rating, in-app purchases, a piracy
 * estimate and each spend of gems or coins. Configure reads the client's current user, so that
 * user must exist when it runs. It subscribes the three change handlers to the user's Coins, Gold
 * and Rating through UniRx value observation. On a device with no PIRACY_INITIALIZED key and a
 * user with no nickname, it also sends an initial piracy level of 0. The change handlers share
 * _currencyCache through CanBeSent, and the spend methods mark whether any purchase has succeeded.
 */
using System;
using System.Collections;
using Ninject;
using System.Collections.Generic;
using QuaneRel.Client.Store;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UniRx;

using QuaneRel.Client;
using UnityClient;
using UnityClient.Store.IAP;
using UnityEngine;

namespace Analytics.Events
{
    public class StoreEventSender : AnalyticsEventSender, IStoreEvent, IConfigurable
    {
        public const string COINS = "coins";

        public const string GEMS = "gems";

        public const string PLAYER_LEVEL = "battleRating";

        public const string PIRACY_INITIALIZED = "PiracyInitialized";

        public StoreEventSender(IKernel kernel) : base(kernel)
        {
            // Captured here so that Configure and ChestUnlockComplete reach the client through the
            // same manager.
            _networkManager = NetworkManager;
        }

        /// <summary>
        /// Last seen coins, gems and rating, in slots 0, 1 and 2; int.MinValue means no value seen yet.
        /// </summary>
        private readonly int[] _currencyCache = {int.MinValue, int.MinValue, int.MinValue};

        public const string PIRACY_LEVEL = "piracyLevel";

        public const string FIRST_PURCHASE = "firstPurchase";

        public const string MAKE_PURCHASE = "makePurchase";

        public const string BECOME_DEPOSITOR = "become_depositor";

        private const string AMOUNT_GEMS_SPENT = "amountGemsSpent";

        private const string AMOUNT_COINS_SPENT = "amountCoinsSpent";

        private const string HAS_PURCHASED = "hasPurchased";

        private const string TIME_REMAINING_MILLISECONDS = "timeRemainingMilliseconds";

        public const string FRICTIONLESS_BUY_COINS = "spendGems_frictionlessBuyCoins";

        public const string BATTLE_REVIVE = "spendGems_battleRevive";

        public const string TALENT_UPGRADE = "spendCoins_talentUpgrade";

        public const string STORE_BUY_TALENT = "spendGems_storeBuyTalent";

        public const string STORE_BUY_COINS = "spendGems_storeBuyCoins";

        public const string STORE_BUY_CHEST = "spendGems_storeBuyChest";

        public const string CHEST_UNLOCK_COMPLETE = "spendGems_chestUnlockComplete";

        private const string CHEST_TYPE = "chestType";

        private const string PRODUCT_ID = "productID";

        private const string TALENT_NAME = "talentName";

        private const string CURRNET_HERO = "currentHero";

        private readonly INetworkManager _networkManager;

        public void Configure()
        {
            var user = _networkManager.Client.User.DbEntity;
            user.ObserveEveryValueChanged(x => x.Coins).Subscribe(CoinsChanged);
            user.ObserveEveryValueChanged(x => x.Gold).Subscribe(GemsChanged);
            user.ObserveEveryValueChanged(x => x.Rating).Subscribe(BattleRaiting);
            // The initial piracy event is sent at most once per PlayerPrefs store and only for a
            // user without a nickname. The key is written before the event is sent.
            if (PlayerPrefs.HasKey(PIRACY_INITIALIZED) || !string.IsNullOrEmpty(user.Nickname)) return;
            PlayerPrefs.SetInt(PIRACY_INITIALIZED, 1);
            PiracyInitialize();
        }

        private void CoinsChanged(int coins)
        {
            if (!CanBeSent(coins, 0)) return;
            var message = MessageTemplate(COINS);
            message.VariableValue = coins;
            OnNext(message);
        }

        private void GemsChanged(int gems)
        {
            // Gems are read from the user's Gold field and cached in slot 1.
            if (!CanBeSent(gems, 1)) return;
            var message = MessageTemplate(GEMS);
            message.VariableValue = gems;
            OnNext(message);
        }

        private void BattleRaiting(int rating)
        {
            if (!CanBeSent(rating, 2)) return;
            var message = MessageTemplate(PLAYER_LEVEL);
            // Unlike coins and gems, the rating goes in ParamValue rather than VariableValue.
            message.ParamValue = rating;
            OnNext(message);
        }

        /// <summary>
        /// The first value only primes the cache and is not sent. Every later value is stored, and
        /// it is sent when it differs from the previously stored value.
        /// </summary>
        private bool CanBeSent(int value, int cacheIndex)
        {
            var previous = _currencyCache[cacheIndex];
            _currencyCache[cacheIndex] = value;
            // Starting from int.MinValue, a value of 100 stores 100 and returns false. A second
            // 100 also returns false. A value of 80 then stores 80 and returns true.
            return previous != int.MinValue && previous != value;
        }

        public void MadePurchase(InAppPurchaseStatistic purchaseStatistic)
        {
            // Both purchase messages share one table, so they carry the same tier and hours.
            var valueTable = new Hashtable {{PLAYER_TIER, PlayerTier}, {HOURS_SINCE_CREATION, HoursSinceCreation}};
            var message = MessageTemplate(MAKE_PURCHASE);
            message.ParamValue = purchaseStatistic.ProductId;
            message.VariableValue = valueTable;
            OnNext(message);

            // A SuccessIapsMade of 0 or 1 counts as the first purchase, which also sends
            // FIRST_PURCHASE and BECOME_DEPOSITOR. From 2 on, only MAKE_PURCHASE goes out.
            if (SuccessIapsMade > 1) return;

            message = MessageTemplate(FIRST_PURCHASE);
            message.ParamValue = purchaseStatistic.ProductId;
            message.VariableValue = valueTable;
            // Only the STORE and FRICTIONLESS locations have names in LOCATIONS.
            message.ParamName = LOCATIONS[purchaseStatistic.Location];
            OnNext(message);
            OnNext(MessageTemplate(BECOME_DEPOSITOR));
        }

        private static readonly IDictionary<InAppPurchaseStatistic.PurchaseLocation, string> LOCATIONS =
            new Dictionary<InAppPurchaseStatistic.PurchaseLocation, string>
            {
                {InAppPurchaseStatistic.PurchaseLocation.STORE, "store"},
                {InAppPurchaseStatistic.PurchaseLocation.FRICTIONLESS, "frictionless"}
            };

        public void PiracyInitialize()
        {
            var message = MessageTemplate(PIRACY_LEVEL);
            message.VariableValue = 0;
            OnNext(message);
        }

        public void UpdatePiracyLevel()
        {
            var message = MessageTemplate(PIRACY_LEVEL);
            // The level is the number of failed purchases beyond twice the successful ones,
            // floored at 0. With 7 total and 2 successful, 5 failed minus 4 gives 1. With 3 total
            // and 1 successful, 2 minus 2 gives 0.
            var suc = SuccessIapsMade*2;
            var failed = TotalIapsMade - SuccessIapsMade;
            var piracy = Mathf.Max(failed - suc, 0);
            message.VariableValue = piracy;
            OnNext(message);
        }

        /// <summary>
        /// True once any in-app purchase has succeeded. The spend events send it as 1 or 0 under
        /// HAS_PURCHASED.
        /// </summary>
        public bool HasPurchased
        {
            get { return SuccessIapsMade > 0; }
        }

        public void FrictionlessBuyCoins(StorePackageCombined pack)
        {
            var message = MessageTemplate(FRICTIONLESS_BUY_COINS);
            message.ParamValue = pack.Id.ToString();
            message.VariableValue = new Hashtable
            {
                {AMOUNT_GEMS_SPENT, pack.Price},
                {HAS_PURCHASED, HasPurchased ? 1 : 0}
            };
            OnNext(message);
        }

        public void StoreBuyCoins(StorePackageCombined pack)
        {
            var message = MessageTemplate(STORE_BUY_COINS);
            message.ParamValue = pack.Id.ToString();
            message.VariableValue = new Hashtable
            {
                {AMOUNT_GEMS_SPENT, pack.Price},
                {HAS_PURCHASED, HasPurchased ? 1 : 0}
            };
            OnNext(message);
        }

        public void BattleRevive(int revivePrice)
        {
            var message = MessageTemplate(BATTLE_REVIVE);
            // The revive is tagged with the current hero rather than a package id.
            message.ParamValue = HeroValue;
            message.VariableValue = new Hashtable
            {
                {AMOUNT_GEMS_SPENT, revivePrice},
                {HAS_PURCHASED, HasPurchased ? 1 : 0}
            };
            OnNext(message);
        }

        public void StoreBuyChest(ChestType chestType, int packPrice)
        {
            var message = MessageTemplate(STORE_BUY_CHEST);
            message.ParamValue = chestType.Name;
            message.VariableValue = new Hashtable
            {
                {AMOUNT_GEMS_SPENT, packPrice},
                {HAS_PURCHASED, HasPurchased ? 1 : 0}
            };
            OnNext(message);
        }

        public void ChestUnlockComplete(UserChest userChest)
        {
            var message = MessageTemplate(CHEST_UNLOCK_COMPLETE);
            message.ParamValue = userChest.ChestType.Name;
            // The time still left on the chest lock, measured against server time, when gems
            // finish it. A lock that has already passed gives a negative value.
            var millisecondsLeft = (int) (userChest.TimeLock.Value - _networkManager.Client.ServerUtcNow).TotalMilliseconds;
            message.VariableValue = new Hashtable
            {
                {AMOUNT_GEMS_SPENT, userChest.ChestType.GoldToOpen},
                {HAS_PURCHASED, HasPurchased ? 1 : 0},
                {TIME_REMAINING_MILLISECONDS, millisecondsLeft}
            };
            OnNext(message);
        }

        public void StoreBuyTalent(UserAbility talent, StorePackageCombined pack)
        {
            var message = MessageTemplate(STORE_BUY_TALENT);
            message.ParamValue = GetTalentDescription(talent);
            // The current level is reported as 0 unless the talent has been viewed.
            message.VariableValue = new Hashtable
            {
                {AMOUNT_GEMS_SPENT, pack.Price},
                {"upgradeLevelCurrent", talent.IsViewed ? talent.UpgradeLevel : 0}
            };
            OnNext(message);
        }

        public void TalentUpgrade(UserAbility talent)
        {
            var message = MessageTemplate(TALENT_UPGRADE);
            message.ParamValue = GetTalentDescription(talent);
            // The coins come from GetTalenPrice, and the new level is the current one plus 1, so a
            // talent at level 3 reports 4.
            message.VariableValue = new Hashtable
            {
                {AMOUNT_COINS_SPENT, GetTalenPrice(talent)},
                {"upgradeLevelNew", talent.UpgradeLevel + 1}
            };
            OnNext(message);
        }
    }
}
