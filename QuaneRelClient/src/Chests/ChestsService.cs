/*
 * Keeps the client's copy of the user's chests (the set on the user's database entity) in step
 * with the master server, and credits what opened chests give. Chests arrive through match
 * results, ChestAdded events and in-app purchases, all funneled into OnChestsAdded. That method
 * skips duplicates by Id and restarts the daily timer for daily chests. Unlock and open requests
 * go to the server via RequestAsync; on an Ok response the chest is unlocked in place, or removed
 * and its coins and cards credited. Chests flagged auto-opened are opened locally after every add
 * and after authentication.
 */
using QuaneRel.Client.Guild;
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Common;
using QuaneRel.Common.GameBalance;
using QuaneRel.Shared;
using ExitGames.Client.Photon;
using Iesi.Collections.Generic;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Common.Shared;
using QuaneRel.Events.Master;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Chests
{
    public class ChestsService : IPhotonEventsHandler
    {
        public event EventHandler ChestDataReceived;

        #region Chest open events
        public event EventHandler<ValueChangedEventArgs<ChestContent>> ChestOpenedReceived;
        public event EventHandler<ValueChangedEventArgs<UserChest>> ChestUnlockedReceived;
        public event EventHandler<ValueChangedEventArgs<ChestOpenResult>> ChestOpenErrorReceived;
        public event EventHandler<ValueChangedEventArgs<ChestOpenResult>> ChestUnlockErrorReceived;
        #endregion Chest open events

        #region Chest add/open events
        public event EventHandler<ValueChangedEventArgs<UserChest>> ChestAddedReceived;
        public event EventHandler<ValueChangedEventArgs<ChestStatus>> ChestAddErrorReceived;
        #endregion Chest add/open events

        /// <summary>
        /// Starts at the server's current time and is replaced on authentication. It is null when
        /// the authenticate response carries no last daily chest time; otherwise it is that time
        /// plus ChestCreatePeriod.
        /// </summary>
        public DateTime? NextWoodenChestTime { get; private set; }

        private readonly QuaneRelClient _client;

        #region Properties

        /// <summary>
        /// The live set on the user entity, so adds and removes here change the user data directly.
        /// </summary>
        private Iesi.Collections.Generic.ISet<UserChest> Chests
        {
            get { return _client.User.DbEntity.Chests; }
        }

        #endregion Properties

        /// <summary>
        /// Hooks the master service's authenticate and match-result notifications, which feed the
        /// daily timer and new chests.
        /// </summary>
        public ChestsService(QuaneRelClient client)
        {
            if (client == null) throw new ArgumentNullException("client");
            _client = client;
            _client.MasterService.OnProcessingMasterAuthenticateResponse += OnProcessingMasterAuthenticateResponse;
            _client.MasterService.OnMatchResultsReceived += OnMatchResultsReceived;
            NextWoodenChestTime = _client.ServerUtcNow;
        }

        /// <summary>
        /// With neither argument set, it clears the time; fromNow takes priority over time.
        /// Example: a ChestCreatePeriod of 7200000 ms from 10:00 gives 12:00.
        /// </summary>
        private void UpdateDailyChestTime(bool fromNow = false, DateTime? time = null)
        {
            if (!fromNow && time == null)
            {
                NextWoodenChestTime = null;
                return;
            }
            NextWoodenChestTime = (fromNow ? _client.ServerUtcNow : (DateTime)time)
                + TimeSpan.FromMilliseconds(_client.StaticData.ChestCreatePeriod);
        }

        /// <summary>
        /// Match rewards go through OnChestAdded like server-pushed chests, so they get the same
        /// duplicate check and auto-open handling.
        /// </summary>
        void OnMatchResultsReceived(MatchResults results)
        {
            if (results.UserChest != null)
            {
                results.UserChest.Configure(_client.StaticData);
                OnChestAdded(results.UserChest);
            }
        }

        #region MasterEvents
        /// <summary>
        /// The cast lets the switch use EventCode names. Unknown codes return false, meaning not
        /// consumed.
        /// </summary>
        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            switch ((EventCode)photonEvent.Code)
            {
                case EventCode.ChestAdded:
                    {
                        var evt = DataContract.Event<ChestAddedEvent>(photonEvent);
                        OnChestsAdded(evt.Chests);
                    }
                    break;
                case EventCode.ChestAddError:
                    {
                        var evt = DataContract.Event<ChestAddErrorEvent>(photonEvent);
                        ChestAddErrorReceived?.Invoke(this, new ValueChangedEventArgs<ChestStatus>(evt.ReasonType));
                    }
                    break;
                default: return false;
            }
            return true;
        }

        /// <summary>
        /// The daily timer is set before ChestDataReceived fires, so listeners read the new time.
        /// Auto-opened chests are handled last.
        /// </summary>
        void OnProcessingMasterAuthenticateResponse(QuaneRelClient sender, AuthenticateResponse args)
        {
            UpdateDailyChestTime(time: args.LastDailyChestTime);
            ChestDataReceived?.Invoke(this, EventArgs.Empty);
            HandleAutoOpened();
        }
        #endregion MasterEvents

        #region Events

        private void OnChestAdded(UserChest chest)
        {
            OnChestsAdded(new [] { chest });
        }

        /// <summary>
        /// Null entries are skipped, and a chest whose Id is already held is ignored, so a repeated
        /// event neither doubles it nor restarts the daily timer. ChestTypeId must have a value,
        /// since it indexes ChestTypes. HandleAutoOpened runs once after the loop, even when
        /// nothing was added.
        /// </summary>
        private void OnChestsAdded(IEnumerable<UserChest> chests)
        {
            foreach (var chest in chests)
            {
                if (chest == null) continue;
                if (Chests.All(c => c.Id != chest.Id))
                {
                    chest.Configure(_client.StaticData);
                    Chests.Add(chest);
                    if (_client.StaticData.ChestTypes[chest.ChestTypeId.Value].IsDaily)
                    {
                        UpdateDailyChestTime(fromNow: true);
                    }
                    ChestAddedReceived?.Invoke(this, new ValueChangedEventArgs<UserChest>(chest));
                }
            }
            HandleAutoOpened();
        }

        /// <summary>
        /// Iterates over a copy because HandleOpened removes each chest from Chests, and changing a
        /// set while enumerating it throws. Rewards come from the chest's own stored abilities,
        /// slot states and coins. ToDictionary throws if two abilities share an AbilityId.
        /// </summary>
        void HandleAutoOpened()
        {
            foreach (var chest in new List<UserChest>(Chests.Where(c=>c.IsAutoOpened)))
            {
                var abilities = chest.Abilities.ToDictionary(x => x.AbilityId.Value, y => y.Cards);
                HandleOpened(chest, abilities, chest.SlotStates.ToArray());
            }
        }

        internal void OnChestReceivedIAP(UserChest userChest)
        {
            OnChestAdded(userChest);
        }

        #endregion Events

        #region Chest Unlock/Open

        /// <summary>
        /// Unlike ChestOpen, an unknown Id here returns a result carrying InternalClientError
        /// instead of throwing.
        /// </summary>
        public IOperationResult<ChestOpenResult> ChestUnlockStart(int chestId)
        {
            if (Chests.FirstOrDefault(c=>c.Id == chestId) == null)
            {
                return new OperationResult<ChestOpenResult>(new ChestOpenResult(ChestOpenResponseType.InternalClientError, chestId));
            }

            return ChestOpen(chestId, startUnlock: true);
        }


        /// <summary>
        /// Sends request to master server to open the chest with such ChestId if it's exists 
        /// and the Client's user has such specific chest
        /// </summary>
        public IOperationResult<ChestOpenResult> ChestOpen(int chestId, bool instantOpen = false, bool startUnlock = false)
        {
            // Ids start at 1. These checks throw rather than return an error result, and instant
            // open needs a chest that is already unlocked.
            if (chestId < 1) throw new ArgumentException("Define the chest unique Id, chestId " + chestId);
            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer) throw new InvalidOperationException("Should be connected to master server");
            var chest = Chests.FirstOrDefault(c => c.Id == chestId);
            if (chest == null) throw new InvalidOperationException("There is no such a chest with id " + chestId);
            if (instantOpen && chest.IsLocked) throw new InvalidOperationException("Instant open is possible only for unlocked chests! Chest: " + chest.ToString());

            return _client.RequestAsync(OperationCode.ChestOpen,
                new ChestOpenRequest { Id = chestId, InstantOpen = instantOpen, StartUnlock = startUnlock }).
                Chain(r =>
                    {
                        // A nonzero return code yields InternalServerError and raises no error
                        // event.
                        if (r.ReturnCode != 0)
                        {
                            Console.WriteLine("ChestOpen: server error: " + r.ReturnCode + ", response: " + r);
                            return new ChestOpenResult(ChestOpenResponseType.InternalServerError, chestId);
                        }
                        var response = DataContract.Response<ChestOpenResponse>(r.Parameters);
                        if (response == null)
                        {
                            return new ChestOpenResult(ChestOpenResponseType.InternalClientError, chestId);
                        }
                        var result = new ChestOpenResult
                        {
                            Response = response,
                            ChestId = chestId
                        };
                        switch (response.Response)
                        {
                            case ChestOpenResponseType.Ok:
                                {
                                    // Looked up again because the chest may have left the set
                                    // while the request was pending, for example through an
                                    // auto-open.
                                    var uc = Chests.FirstOrDefault(c => c.Id == chestId);
                                    if (uc == null)
                                    {
                                        // result.Response is this same object, so the caller sees
                                        // InternalClientError; no event fires.
                                        response.Response = ChestOpenResponseType.InternalClientError;
                                        return result;
                                    }
                                    // An unlock only starts the timer. If both flags are set, this
                                    // path wins and no gold is charged.
                                    if (startUnlock)
                                    {
                                        HandleUnlock(uc);
                                        break;
                                    }
                                    if (instantOpen)
                                    {
                                        // Instant open charges the chest type's GoldToOpen as a
                                        // negative change. The second ChangeCurrencies argument is
                                        // the gold delta, as ApplyChestContent shows.
                                        _client.MasterService.CurrenciesService.ChangeCurrencies(0, -_client.StaticData.ChestTypes[uc.ChestTypeId.Value].GoldToOpen);
                                    }
                                    uc.Coins = response.Coins;
                                    HandleOpened(uc, response.Abilities, response.SlotStates);
                                }
                                break;
                            // Non-Ok responses raise the unlock or the open error event, depending
                            // on startUnlock.
                            default:
                                {
                                    if (startUnlock)
                                    {
                                        ChestUnlockErrorReceived?.Invoke(this, new ValueChangedEventArgs<ChestOpenResult>(result));
                                        break;
                                    }
                                    ChestOpenErrorReceived?.Invoke(this, new ValueChangedEventArgs<ChestOpenResult>(result));
                                }
                                break;
                        }
                        return result;
                    });
        }

        /// <summary>
        /// Reads the set entry by Id and throws if it is gone. Example: a TimeToOpenH of 3 at 12:00
        /// server time sets TimeLock to 15:00.
        /// </summary>
        void HandleUnlock(UserChest uChest)
        {
            var udc = Chests.First(c => c.Id == uChest.Id);
            udc.TimeLock = _client.ServerUtcNow + TimeSpan.FromHours(_client.StaticData.ChestTypes[udc.ChestTypeId.Value].TimeToOpenH);
            udc.IsLocked = false;
            ChestUnlockedReceived?.Invoke(this, new ValueChangedEventArgs<UserChest>(udc));
        }

        /// <summary>
        /// A null abilities map becomes empty. The chest is removed from Chests before
        /// ChestOpenedReceived fires, and currencies and cards are applied after it. Listeners
        /// therefore see the set without the chest but balances from before the open.
        /// </summary>
        void HandleOpened(UserChest uc, Dictionary<int, int> abilities, ChestSlotState[] slotStates)
        {
            abilities = abilities ?? new Dictionary<int, int>();
            uc.Abilities = abilities.Select(ab => new ChestAbility { AbilityId = ab.Key, Cards = ab.Value }).ToHashedSet();
            uc.SlotStates = slotStates;
            Chests.Remove(uc);
            ChestOpenedReceived?.Invoke(this, new ValueChangedEventArgs<ChestContent>(new ChestContent { Chest = uc, Abilities = abilities, SlotStates = slotStates }));
            ApplyChestContent(uc.Coins, 0, abilities);
        }

        private void ApplyChestContent(int coinsDiff, int goldDiff, Dictionary<int, int> abilities)
        {
            _client.MasterService.CurrenciesService.ChangeCurrencies(coinsDiff, goldDiff);
            if (abilities != null)
            {
                _client.Balance.Ability.ApplyAddCardsMany(_client.User.DbEntity, abilities);
            }
        }

        /// <summary>
        /// Payload of ChestOpenedReceived: the opened chest, its ability-to-card-count map and its
        /// slot states.
        /// </summary>
        public struct ChestContent
        {
            public UserChest Chest;
            public Dictionary<int, int> Abilities;
            public ChestSlotState[] SlotStates { get; set; }

            /// <summary>
            /// Example: chest 5 with 20 coins and abilities {3:10} prints "ChestId 5, Coins: 20,
            /// Abilities: a3/c10, States: " followed by the slot states. A null map prints 0, and
            /// null states print NO SLOTS.
            /// </summary>
            public override string ToString()
            {
                return "ChestId " + Chest.Id + ", Coins: " + Chest.Coins + ", Abilities: " +
                       (Abilities == null ? "0" : string.Join(", ", Abilities.Select(t => "a" + t.Key + "/c" + t.Value).ToArray())) +
                       ", States: " + (SlotStates == null ? "NO SLOTS" : string.Join(", ", SlotStates.Select(s => s.ToString()).ToArray()));
            }
        }
        #endregion Chest Unlock/Open

        /// <summary>
        /// Builds a chest locally from balance rules; it is neither sent to the server nor added to
        /// Chests. Daily slots use the daily type, Bonus slots a random battle type for the user's
        /// rating, and any other slot type throws. A call with only a slot type binds to this
        /// overload, because C# prefers the candidate that needs no default arguments, so
        /// UseMaxAbilityLevel is not set.
        /// </summary>
        public UserChest MakeFakeChest(ChestSlotType slotType)
        {
            ChestType chestType;
            switch (slotType)
            {
                case ChestSlotType.Daily:
                    chestType = _client.Balance.Chest.GetDailyChestType;
                    break;
                case ChestSlotType.Bonus:
                    chestType = _client.Balance.Chest.GetRandomBattleChestType(_client.User.DbEntity.Rating);
                    break;
                default: throw new ArgumentOutOfRangeException("Do not know what to do with the slotType " + slotType);
            }
            var uc = _client.Balance.Chest.ChestCreateFull(chestType, _client.User.DbEntity);
            if (_client.StaticData.ChestTypes[uc.ChestTypeId.Value].IsDaily)
            {
                uc.TimeLock = _client.ServerUtcNow;
            }
            return uc;
        }

        public void HandleUpdate()
        {
        }

        /// <summary>
        /// Makes the same type choice as the one-argument overload and passes independent on. It is
        /// reached only when independent is given explicitly.
        /// </summary>
        public UserChest MakeFakeChest(ChestSlotType slotType, bool independent = true)
        {
            ChestType chestType;
            switch (slotType)
            {
                case ChestSlotType.Daily:
                    chestType = _client.Balance.Chest.GetDailyChestType;
                    break;
                case ChestSlotType.Bonus:
                    chestType = _client.Balance.Chest.GetRandomBattleChestType(_client.User.DbEntity.Rating);
                    break;
                default: throw new ArgumentOutOfRangeException("Do not know what to do with the slotType " + slotType);
            }
            return MakeFakeChest(chestType, independent);
        }

        /// <summary>
        /// UseMaxAbilityLevel is static and shared. It is set to independent just for the
        /// ChestCreateFull call and then put back to false. Daily chests get a TimeLock of now.
        /// </summary>
        public UserChest MakeFakeChest(ChestType chestType, bool independent = true)
        {
            ChestBalance.UseMaxAbilityLevel = independent;
            var uc = _client.Balance.Chest.ChestCreateFull(chestType, _client.User.DbEntity);
            ChestBalance.UseMaxAbilityLevel = false;
            if (_client.StaticData.ChestTypes[uc.ChestTypeId.Value].IsDaily)
            {
                uc.TimeLock = _client.ServerUtcNow;
            }
            return uc;
        }

        /// <summary>
        /// Allowed only while TotalBattles is at most ChestAmountOfTutorialBattles and a victorious
        /// chest is held; otherwise it throws. If gold already covers that chest's GoldToOpen, it
        /// returns true without a request. Example: with GoldToOpen 30 and 10 gold, the request is
        /// sent, and on return code 0 the client adds 30, giving 40.
        /// </summary>
        public IOperationResult<bool> ChestAwardGoldToOpen()
        {
            if (_client.User.DbEntity.TotalBattles > _client.StaticData.ChestAmountOfTutorialBattles)
            {
                throw new InvalidOperationException("Is not allowed in non tutorial mode!");
            }
            var uc = Chests.FirstOrDefault(c => _client.StaticData.ChestTypes[c.ChestTypeId.Value].IsVictorious);
            if (uc == null)
            {
                throw new InvalidOperationException("User does not have victorious chests yet");
            }
            if (_client.StaticData.ChestTypes[uc.ChestTypeId.Value].GoldToOpen <= _client.User.DbEntity.Gold)
            {
                return new OperationResult<bool>(true);
            }
            return _client.RequestAsync(OperationCode.ChestAwardGoldToOpen, null).Chain(r =>
                {
                    var success = r.ReturnCode == 0;
                    if (success)
                    {
                        // The amount credited locally comes from static data, not from the
                        // response.
                        _client.MasterService.CurrenciesService.ChangeCurrencies(0, _client.StaticData.ChestTypes[uc.ChestTypeId.Value].GoldToOpen);
                    }
                    return success;
                });
        }
    }
}
