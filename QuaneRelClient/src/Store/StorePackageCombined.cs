/*
 * Combines a static store package with, for dynamic packages, its server-side dynamic entry and
 * the user's purchase count into one purchasable object. The two-argument constructor copies the
 * static fields and prices fixed and chest packages. The four-argument constructor runs that first
 * and then overwrites price and limits from the dynamic entry. Purchases go to the store service:
 * card packages through the talent-card path with an amount, and every other type by package id
 * with no amount.
 */
using System;
using JetBrains.Annotations;
using QuaneRel.Common;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Store
{
    public class StorePackageCombined
    {
        public int Id { get; set; }
        [UsedImplicitly]
        public string Name { get; set; }
        public StoreItemType StoreItemType { get; set; }
        [UsedImplicitly]
        public int Price { get; set; }
        [UsedImplicitly]
        public int AmountOfItemsInPack { get; set; }
        [UsedImplicitly]
        public int SubTypeId { get; set; }
        public bool IsDynamic { get; set; }
        /// <summary>
        /// Copied from the dynamic entry; stays null for packages built without one.
        /// </summary>
        public DateTime? GenerationTime;
        [UsedImplicitly]
        public int MaxAmount { get; set; }

        public int CurrentAmount { get; set; }

        /// <summary>
        /// Remaining purchases for a dynamic package; for example, MaxAmount 5 with CurrentAmount 2
        /// gives 3. Non-dynamic packages report int.MaxValue. A dynamic package built with only the
        /// two-argument constructor has both counts at 0 and so reads 0.
        /// </summary>
        public int AllowedAmount => IsDynamic ? MaxAmount - CurrentAmount : int.MaxValue;

        public int ItemId { get; set; }


        private StoreService _storeService;
        private StorePackage _basePakage;
        private StorePackageDynamic _spd;
        private StoreUserAccounting _sua;
        private ChestBalance _cBalance;

        private QuaneRelClient _client;

        /// <summary>
        /// Reads the user's gold on each call, so the answer can change without the package being
        /// rebuilt.
        /// </summary>
        public bool IsPurchasable => AllowedAmount > 0 && _client.User.DbEntity.Gold >= Price; 
        public virtual string NameDisplayed { get; set; }

        [Obsolete("This property has been deprecated. Use Purchase methods in this class instead.")]
        public int PackageDynamicId { get; set;}

        /// <summary>
        /// The chained constructor runs BuildPackage first, so the price, limits and item id copied
        /// here override what it set. A null sua means nothing has been bought yet.
        /// </summary>
        public StorePackageCombined(QuaneRelClient client, StorePackage basePakage, StorePackageDynamic spd, StoreUserAccounting sua)
            : this(client, basePakage)
        {
            _spd = spd;
            _sua = sua;
            BuildDynamicPackage();
        }

        public StorePackageCombined(QuaneRelClient client, StorePackage basePakage)
        {
            _client = client;
            _storeService = _client.MasterService.StoreService;
            _basePakage = basePakage;
            _cBalance = _client.Balance.Chest;
            BuildPackage();
        }
        
        void BuildPackage()
        {
            Id = _basePakage.Id;
            Name = _basePakage.Name;
            StoreItemType = _basePakage.StoreItemType;

            // A null subtype leaves SubTypeId at 0, which is then the subtype used for chest
            // pricing.
            if (_basePakage.SubTypeId != null)
            {
                SubTypeId = _basePakage.SubTypeId.Value;
            }

            // A null count means one item per pack.
            AmountOfItemsInPack = _basePakage.Count == null ? 1 : _basePakage.Count.Value;

            IsDynamic = _basePakage.IsDynamic;
            NameDisplayed = _basePakage.NameDisplayed;
            
            // Dynamic packages leave Price at 0 here; BuildDynamicPackage supplies it from the
            // dynamic entry.
            if (IsDynamic)
            {
                return;
            }

            if (StoreItemType == StoreItemType.Chests)
            {
                // Chest price depends on the subtype and the user's rating at build time, so it
                // changes only when the package is rebuilt.
                this.Price = _cBalance.GetChestPriceInStore(SubTypeId, _client.User.DbEntity.Rating);
                return;
            }

            // Fixed, non-chest packages need a non-null static Price, since reading Value on a
            // null Nullable throws.
            Price = _basePakage.Price.Value;
        }


        void BuildDynamicPackage()
        {
            MaxAmount = _spd.MaxAmount;
            // A missing accounting entry counts as zero purchased.
            CurrentAmount = _sua == null ? 0 : _sua.Amount;
            ItemId = _spd.ItemId;
            Price = _spd.Price;
            PackageDynamicId = _spd.Id;
            GenerationTime = _spd.GenerationTime;
        }


        /// <summary>
        /// Purchase this package. Must be used with item id or chest packages only.
        /// </summary>
        public IOperationResult<StorePurchasePackageResponse> Purchase()
        {
            // Card packages need an amount, so this overload refuses them locally with
            // InternalClientError and sends no request.
            if (this.StoreItemType == StoreItemType.Cards)
            {
                Console.WriteLine(
                    string.Format("Use constructor with amount argument for package type {0}", this.StoreItemType));
                return new OperationResult<StorePurchasePackageResponse>(new StorePurchasePackageResponse
                {
                    Response = StorePackageOpenResponseType.InternalClientError
                });
            }

            return Purchase(0);
        }

        /// <summary>
        /// Purchase this package. Amount is used for abilities only. Make sure you follow the logic. 
        /// </summary>
        public IOperationResult<StorePurchasePackageResponse> Purchase(int amount)
        {
            // Cards are bought by ItemId and amount; the store service throws ArgumentException
            // when amount is below 1, for example Purchase(0) on a cards package.
            if (this.StoreItemType == StoreItemType.Cards)
            {
                return _storeService.PurchaseTalentCards(this.ItemId, amount);
            }
            else
            {
                // Other types reject a positive amount. Zero or negative values fall through to a
                // purchase by package id, and no amount is sent.
                if (amount > 0)
                {
                    Console.WriteLine(
                        string.Format("Amount cannot be used with package type {0}", this.StoreItemType));
                    return new OperationResult<StorePurchasePackageResponse>(new StorePurchasePackageResponse
                    {
                        Response = StorePackageOpenResponseType.InternalClientError
                    });
                }
                return _storeService.PurchasePackage(Id);
            }
        }
    }
}
