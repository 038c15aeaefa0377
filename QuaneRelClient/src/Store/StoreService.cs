/*
 * Keeps the client's store view in step with the master server and sends purchases. Two lists, the
 * dynamic package entries and the user's per-package purchase counts, are filled from the
 * authenticate response and then changed by server events. After each change,
 * RegenerateCombinedPackages rebuilds StorePackagesCombined from the static packages and raises
 * StorePackagesUpdated. Every purchase goes through PurchasePackage. On a successful reply it
 * passes on the gold value and then lets PurchasePackageApply apply the effect for the package
 * type and raise the matching events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using JetBrains.Annotations;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Events.Master;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Store
{
    public class StoreService : IPhotonEventsHandler
    {

        private readonly QuaneRelClient _client;

        /// <summary>
        /// Never null: each assignment either builds an empty list for missing data or calls
        /// ToList.
        /// </summary>
        [NotNull]
        List<StorePackageDynamic> StorePackagesDynamic { get; set; } = new List<StorePackageDynamic>();

        /// <summary>
        /// Purchase counts for the current user; RegenerateCombinedPackages pairs them with dynamic
        /// entries by the entry's Id.
        /// </summary>
        [NotNull]
        List<StoreUserAccounting> StoreUserAccountings { get; set; } = new List<StoreUserAccounting>();

        /// <summary>
        /// Replaced by a new list on each rebuild rather than edited in place, so a reference held
        /// from before keeps the older package objects.
        /// </summary>
        public List<StorePackageCombined> StorePackagesCombined { get; set; } = new List<StorePackageCombined>();

        public event EventHandler<ValueChangedEventArgs<PurchasedTalent>> TalentCardsPurchased;
        public event EventHandler<ValueChangedEventArgs<StorePackageOpenResponseType>> TalentCardsPurchaseFailed;
        
        public event EventHandler<ValueChangedEventArgs<int>> CoinsPurchased;
        public event EventHandler<ValueChangedEventArgs<StorePackageOpenResponseType>> CoinsPurchaseFailed;
        
        public event EventHandler<ValueChangedEventArgs<StorePackageOpenResponseType>> PurchaseFailed;

        public event EventHandler<ValueChangedEventArgs<List<StorePackageCombined>>> StorePackagesUpdated;

        /// <summary>
        /// Payload of TalentCardsPurchased: the ability id reported by the server and the number of
        /// cards requested.
        /// </summary>
        public struct PurchasedTalent
        {
            public int AbilityId { get; set; }

            public int Count { get; set; }

            public override string ToString() {
                return String.Concat("PurchasedTalent: id:", AbilityId, ", c:", Count);
            }
        }
        
        
        /// <summary>
        /// Subscribes so both lists are reloaded and the combined list rebuilt each time a master
        /// authenticate response is processed.
        /// </summary>
        public StoreService(QuaneRelClient client)
        {
            if (client == null) { throw new ArgumentNullException(nameof(client)); }
            
            _client = client;

            _client.MasterService.OnProcessingMasterAuthenticateResponse += OnProcessingMasterAuthenticateResponse;
        }

        void OnProcessingMasterAuthenticateResponse(QuaneRelClient sender, AuthenticateResponse args)
        {
            // Null arrays in the response become empty lists so later lookups do not meet null.
            StorePackagesDynamic = args.StoreDynamicData.DynamicData == null ? 
                new List<StorePackageDynamic>() : args.StoreDynamicData.DynamicData.ToList();

            StoreUserAccountings = args.StoreDynamicData.UserAccountings == null ?
                new List<StoreUserAccounting>() : args.StoreDynamicData.UserAccountings.ToList();

            RegenerateCombinedPackages();
        }

        /// <summary>
        /// Returns true only for the two store event codes handled below, and false for any other
        /// code.
        /// </summary>
        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            var c = (EventCode)photonEvent.Code;
            switch (c)
            {
                case EventCode.StorePackagesUpdated:
                {
                    var ev = DataContract.Event<StorePackagesUpdatedEvent>(photonEvent);
                    // A new set of dynamic packages discards all purchase counts, so every dynamic
                    // package shows CurrentAmount 0 until accounting events arrive again.
                    StorePackagesDynamic = ev.Packages.ToList();
                    StoreUserAccountings = new List<StoreUserAccounting>();
                    RegenerateCombinedPackages();
                    break;
                }
                case EventCode.StoreUserAccountingUpdated:
                {
                    var ev = DataContract.Event<StoreUserAccountingUpdatedEvent>(photonEvent);
                    // The event carries a change that is added to the stored count, not a new
                    // total.
                    UpdateUserPackageCounter(ev.PackageId, ev.Amount);
                    break;
                }
                default:
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Adds the delta to the entry with that PackageId or creates one for the current user; for
        /// example, 2 plus 1 becomes 3, and a missing entry with amount 1 starts at 1. It then
        /// rebuilds the combined list so AllowedAmount reflects the new count.
        /// </summary>
        void UpdateUserPackageCounter(int packageId, int amount)
        {
            var f = StoreUserAccountings.FirstOrDefault(p => p.PackageId == packageId);
            if (f != null)
            {
                Console.WriteLine($"Amount for item in exists package {packageId} was changed from {f.Amount} to {f.Amount + amount}");
                f.Amount += amount;
            }
            else
            {
                StoreUserAccountings.Add(new StoreUserAccounting
                {
                    PackageId = packageId,
                    UserId = _client.User.Id,
                    Amount = amount
                });
                Console.WriteLine($"Amount for item in new package {packageId} was changed from 0 to {amount}");

            }
            RegenerateCombinedPackages();
        }
        /// <summary>
        /// Purchases talents of specified ability
        /// </summary>
        /// <param name="amount">Amount of talent items which will be added for that ability.</param>
        public IOperationResult<StorePurchasePackageResponse> PurchaseTalentCards(int abilityId, int amount)
        {
            // An amount below 1 throws before any lookup or request.
            if (amount < 1)
            {
                throw new ArgumentException("Define the proper amount of cards for purchase");
            }

            // The dynamic entry is found by its ItemId, the ability id. With no entry the limit is
            // treated as reached: TalentCardsPurchaseFailed fires and nothing is sent.
            StorePackageDynamic spd = StorePackagesDynamic.FirstOrDefault(p => p.ItemId == abilityId);

            if (spd == null)
            {
                TalentCardsPurchaseFailed?.Invoke(this, new ValueChangedEventArgs<StorePackageOpenResponseType>(StorePackageOpenResponseType.CardsLimitReached));
                return new OperationResult<StorePurchasePackageResponse>(new StorePurchasePackageResponse
                {
                    Response = StorePackageOpenResponseType.CardsLimitReached
                });
            }
            // The entry's PackageId must be set; the entry's own Id is sent as PackageDynamicId.
            return PurchasePackage(spd.PackageId.Value, amount, spd.Id);
        }

        /// <summary>
        /// Purchase package. 
        /// </summary>
        /// <param name="packageId">Package Id</param>
        /// <param name="amount">Used for ability cards only.</param>
        /// <param name="packageDynamicId">Used for ability cards only</param>
        /// <exception cref="ArgumentException">Package id not in range or package not found</exception>
        public IOperationResult<StorePurchasePackageResponse> PurchasePackage(
            int packageId, 
            int amount = 0, 
            int packageDynamicId = 0)
        {
            // Checks run in this order: connection, id range, presence in static data. Each one
            // throws rather than returning a failed result.
            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
            {
                throw new InvalidOperationException("Should be connected to master server!");
            }
            
            if (packageId < 1)
            {
                throw new ArgumentException(@"Define the proper package unique Id");
            }

            if (!_client.StaticData.StorePackages.ContainsKey(packageId))
            {
                throw new ArgumentException(@"Cannot find such package Id " + packageId, nameof(packageId));
            }

            var package = _client.StaticData.StorePackages[packageId];

            // The continuation runs when the reply arrives. A non-zero return code yields
            // InternalClientError without raising PurchaseFailed.
            return _client.RequestAsync(
                OperationCode.PackagePurchase,
                new StorePurchasePackageRequest
                {
                    PackageId = packageId,
                    Amount = amount,
                    PackageDynamicId = packageDynamicId
                }).Chain(r => {
                    if (r.ReturnCode == 0)
                    {
                        var result = DataContract.Response<StorePurchasePackageResponse>(r.Parameters);
                        if (result.Response == StorePackageOpenResponseType.Ok)
                        {
                            // The server's gold value is passed on before the local effect is
                            // applied. The returned response is then the one built by
                            // PurchasePackageApply, which carries only its status.
                            _client.MasterService.CurrenciesService.ChangeCurrencies(0, result.Gold);
                            result = PurchasePackageApply(result, amount).Result;
                        }
                        else
                        {
                            // A refusal by the server keeps the server's response as the result
                            // and raises PurchaseFailed with its status.
                            PurchaseFailed?.Invoke(this, new ValueChangedEventArgs<StorePackageOpenResponseType>(result.Response));
                        }
                        
                        return result;
                    }
                    return new StorePurchasePackageResponse
                    {
                        Response = StorePackageOpenResponseType.InternalClientError
                    };
                });
        }

        /// <summary>
        /// Applies a successful purchase using the static package named in rr. A missing package,
        /// an inactive package, or a dynamic package without an entry returns an error status. By
        /// then the caller has already passed on the gold change.
        /// </summary>
        private IOperationResult<StorePurchasePackageResponse> PurchasePackageApply(StorePurchasePackageResponse rr, int amount)
        {
            StorePackage package;
            if (!_client.StaticData.StorePackages.TryGetValue(rr.PackageId, out package))
            {
                Console.WriteLine(string.Format("Server sent a package that does not exist in the store: {0}", rr));
                return new OperationResult<StorePurchasePackageResponse>(new StorePurchasePackageResponse
                {
                    Response = StorePackageOpenResponseType.InternalServerError
                });
            }
            
            if (!package.IsActive)
            {
                Console.WriteLine(string.Format("Cannot buy inactive package {0} for request {1}", package, rr));
                return new OperationResult<StorePurchasePackageResponse>(new StorePurchasePackageResponse
                {
                    Response = StorePackageOpenResponseType.InternalClientError
                });
            }

            // The dynamic entry is matched by base package id, the same key
            // RegenerateCombinedPackages uses.
            StorePackageDynamic spd = StorePackagesDynamic.FirstOrDefault(p => p.PackageId == rr.PackageId);

            if (package.IsDynamic && spd == null)
            {
                Console.WriteLine(string.Format("Cannot find dynamic part for package {0} for request {1}", package, rr));
                return new OperationResult<StorePurchasePackageResponse>(new StorePurchasePackageResponse
                {
                    Response = StorePackageOpenResponseType.InternalClientError
                });
            }

            switch (package.StoreItemType)
            {
                case StoreItemType.Coins:
                    // Coin packages raise the event and add the pack's Count as the first currency
                    // argument; Count must be non-null for them.
                    CoinsPurchased?.Invoke(this, new ValueChangedEventArgs<int>(package.Count.Value));
                    _client.MasterService.CurrenciesService.ChangeCurrencies(package.Count.Value, 0);
                   break;
                case StoreItemType.Cards:
                    Console.WriteLine($"Talents for ability Id {spd.ItemId} were purchased, amount  {amount}, packageDynamic {spd}");
                    // The event and the card grant use the server's rr.ItemId and the requested
                    // amount; for example, amount 3 adds three cards of that ability to the user
                    // entity.
                    TalentCardsPurchased?.Invoke(this, new ValueChangedEventArgs<PurchasedTalent>(
                        new PurchasedTalent
                        {
                            AbilityId = rr.ItemId,
                            Count = amount
                        }));
                    _client.Balance.Ability.AddAbilityCard(_client.User.DbEntity, rr.ItemId, amount);
                    break;
                // Chests need no local change here beyond the gold update already made by the
                // caller.
                case StoreItemType.Chests:
                    break;
                default:
                    Console.WriteLine("Error: Do not know package type " + package);
                    return new OperationResult<StorePurchasePackageResponse>(new StorePurchasePackageResponse
                    {
                        Response = StorePackageOpenResponseType.InternalClientError
                    });
            }
            return new OperationResult<StorePurchasePackageResponse>(new StorePurchasePackageResponse
            {
                Response = StorePackageOpenResponseType.Ok
            });
        }

        /// <summary>
        /// Rebuilds from each active static package: fixed packages always appear, dynamic ones
        /// only with a matching entry. Every item is a new StorePackageCombined, so chest prices,
        /// gold checks and purchase counts are read again from the current user and lists.
        /// </summary>
        void RegenerateCombinedPackages()
        {
            var p = new List<StorePackageCombined>();

            foreach (var basePakage in _client.StaticData.StorePackages.Values)
            {
                if (!basePakage.IsActive)
                {
                    continue;
                }

                StorePackageCombined spp;
                if (basePakage.IsDynamic)
                {
                    StorePackageDynamic spd = StorePackagesDynamic.FirstOrDefault(p1 => p1.PackageId == basePakage.Id);
                    // A dynamic package without a dynamic entry is left out of the list.
                    if (spd == null)
                    {
                        continue;
                    }
                    // Accounting is matched by the dynamic entry id, not the base package id.
                    StoreUserAccounting sua = StoreUserAccountings.FirstOrDefault(s => s.PackageId == spd.Id);
                    spp = new StorePackageCombined(_client, basePakage, spd, sua);
                }
                else
                {
                    spp = new StorePackageCombined(_client, basePakage);
                }
                p.Add(spp);
            }
            // The whole list is swapped in before the event, so handlers receive the finished
            // list.
            StorePackagesCombined = p;
            StorePackagesUpdated?.Invoke(this, new ValueChangedEventArgs<List<StorePackageCombined>>(StorePackagesCombined));
        }

        /// <summary>
        /// Does no per-update work; store changes arrive only through events and replies.
        /// </summary>
        public void HandleUpdate() { }
    }
}
