/*
 * Manages the player's talents (user abilities) on the client. It reads static ability definitions
 * and the user's owned abilities, and sends equip, unequip, swap, upgrade and viewed requests to
 * the master service. Static definitions come from StaticData.Abilities keyed by ability id, while
 * ownership, selection and view flags come from the user entity's Abilities; both are read live
 * through private properties on each access. Server replies arrive as OnReceived or OnCompleted
 * callbacks, which become logs, analytics calls, message-bus posts and pushes on the public
 * subjects. Newly added cards are reported to analytics only after Configure has been called.
 */
using System;
using IoC;
using Iesi.Collections.Generic;
using QuaneRel.Client;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.InGame;
using QuaneRel.Utils;
using SimpleLogger;
using QuaneRel.UserInfo;
using UniRx;
using UnityClient;
using UnityClient.Messaging;
using UnityEngine;
using System.Collections.Generic;
using Analytics;
using System.Linq;
using QuaneRel.Common;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Talents
{
    public class TalentService : IConfigurable, IHeroTalentService
    {
        private readonly IGameCurrency _gameCurrency;
        /// <summary>
        /// Holds only the card-added subscription made in Configure; each equip or swap request
        /// uses its own CompositeDisposable instead.
        /// </summary>
        private readonly CompositeDisposable _disposable;
        private readonly INetworkManager _networkManager;
        private readonly AnalyticsManager _analyticsManager;

        public event Action<UserAbility, UserAbility> OnTalentsSwaped;
        public event Action<UserAbility, int> OnTalentReplaced;

        public readonly ISubject<Ability> TalentInfoOpened = new Subject<Ability>();
        public readonly ISubject<Ability> TalentSelected = new Subject<Ability>();
        public readonly IReactiveProperty<UserAbility> ChosenForReplaceTalent = new ReactiveProperty<UserAbility>();
        public readonly IReactiveProperty<bool> ChosenEquippedTalent = new ReactiveProperty<bool>();
        public readonly ISubject<UserAbility> TalentUpgraded = new Subject<UserAbility>();
        public readonly ISubject<UserAbility> TalentReloaded = new Subject<UserAbility>();
        public readonly ISubject<UserAbility> TalentEquipped = new Subject<UserAbility>();
        public readonly ISubject<List<UserAbility>> NewTalentsReceived = new Subject<List<UserAbility>>();
        /// <summary>
        /// Cache from universal ability id to ability name, filled by AnyUniversal on first use and
        /// refilled only while it is empty.
        /// </summary>
        private readonly Dictionary<int, string> _universalTalenstMap;

        public TalentService(INetworkManager networkManager, IGameCurrency gameCurrency, AnalyticsManager analyticsManager)
        {
            _networkManager = networkManager;
            _gameCurrency = gameCurrency;
            _analyticsManager = analyticsManager;
            _disposable = new CompositeDisposable();
            _universalTalenstMap = new Dictionary<int, string>();

            // Registering in the constructor makes the instance resolvable through Ioc as soon as
            // it is built, before Configure runs.
            Ioc.Register(this);
        }

        public void Configure()
        {
            // Clear disposes the previous subscription, so calling Configure again does not attach
            // a second OnAbilityCardAdded handler.
            _disposable.Clear();

            var masterService = _networkManager.Client.MasterService;
            Observable.FromEvent<int[]>(h => masterService.OnAbilityCardAdded += h, h => masterService.OnAbilityCardAdded -= h)
                .Subscribe(CardsAdded)
                .AddTo(_disposable);
        }

        /// <summary>
        /// lockedIds is a deferred query, so IsTalentLocked is re-run against the current user
        /// abilities each time an ability is compared in the loop. Example: ids [7, 9] with 9
        /// already owned reports only ability 7, and only if 7 exists in the static data.
        /// </summary>
        private void CardsAdded(IEnumerable<int> ids)
        {
            var lockedIds = ids.Where(IsTalentLocked);
            var unlockedAbilities = AllAbilities.Where(a => lockedIds.Contains(a.Id));

            foreach (var ability in unlockedAbilities)
            {
                _analyticsManager.TalentsEvent.TalentUnlocked(ability);
            }
        }

        public IEnumerable<UserAbility> GetEquippedPassiveTalents()
        {
            return GetTalentsForClass().Where(a => !GetTalentEntity(a).IsActive);
        }

        public IEnumerable<UserAbility> GetEquippedActiveTalents()
        {
            return GetTalentsForClass().Where(a => GetTalentEntity(a).IsActive);
        }

        public Dictionary<int, UserAbility> GetEquippedTalentsForClass()
        {
            // Abilities with a null AbilityId are dropped before keying; ToDictionary throws if
            // two selected abilities share one AbilityId.
            return GetTalentsForClass().Where(a => a.AbilityId != null).ToDictionary(a => a.AbilityId.Value);
        }

        IEnumerable<UserAbility> GetTalentsForClass()
        {
            // Keeps abilities that are both flagged IsSelected and whose static entity belongs to
            // the currently selected character's class.
            return UserAbilities.Where(a => a.IsSelected && GetTalentEntity(a).Class.Id == SelectedClassId);
        }

        public Dictionary<int, UserAbility> GetUnlockedTalentsForClass()
        {
            return GetUnlockedTalentsForClass(SelectedClassId);
        }

        public Dictionary<int, UserAbility> GetUnlockedTalentsForClass(int classId)
        {
            // Unlike the equipped queries, IsSelected is ignored: any ability present in the
            // user's list for that class counts as unlocked.
            return UserAbilities.Where(userAbility => GetTalentEntity(userAbility).Class.Id == classId)
                .Where(userAbility => userAbility.AbilityId != null)
                .ToDictionary(userAbility => userAbility.AbilityId.Value);
        }

        public Dictionary<int, Ability> GetAllTalentsForClass(int classId)
        {
            return InternalGetAllTalentsForClass(classId);
        }

        public Dictionary<int, Ability> GetAllTalentsForClass()
        {
            return InternalGetAllTalentsForClass(SelectedClassId);
        }

        public string GetBuffDescription(ActorBuff args)
        {
            if (args == null)
            {
                return string.Empty;
            }

            // Prefers the entity carried by the buff's source ability; otherwise the id is derived
            // by TalentsUtility, and GetAbilityById yields null for an unknown id, giving an empty
            // description.
            Ability ability = args.SourceAbility != null ? args.SourceAbility.DbEntity : GetAbilityById(TalentsUtility.GetAbilityId(args));

            if (ability == null)
            {
                return string.Empty;
            }

            return TalentsUtility.GetDescription(ability, args.UpgradeLevel, TalentsUtility.TalentDescType.SHORT);
        }

        Dictionary<int, Ability> InternalGetAllTalentsForClass(int classId)
        {
            // Works on a snapshot of the static dictionary, keyed by the entity's own Id; Add
            // throws if two entries of the class share an Id.
            var idAndAbility = ComplexAbilities.ToList();
            Dictionary<int, Ability> abilities = new Dictionary<int, Ability>();

            for (int i = 0; i < idAndAbility.Count; ++i)
            {
                if (idAndAbility[i].Value.DbEntity.Class.Id == classId)
                {
                    abilities.Add(idAndAbility[i].Value.DbEntity.Id, idAndAbility[i].Value.DbEntity);
                }
            }
            return abilities;
        }

        public List<Ability> GetAllTalents()
        {
            // Returns every static entity in the dictionary's enumeration order, without class
            // filtering.
            var idAndAbility = ComplexAbilities.ToList();
            List<Ability> abilities = new List<Ability>();

            for (int i = 0; i < idAndAbility.Count; ++i)
            {
                abilities.Add(idAndAbility[i].Value.DbEntity);
            }
            return abilities;
        }

        public List<Ability> GetAllTalentsByTier(int tier)
        {
            // An unknown tier gives an empty list instead of throwing.
            if (!_networkManager.Client.StaticData.ChestTiers.ContainsKey(tier))
            {
                return new List<Ability>();
            }
            // GetValueOrDefault turns weights without an ability id into 0, which then matches
            // only an ability whose Id is 0.
            List<int> tierAbilityIds = _networkManager.Client.StaticData.ChestTiers[tier].TierRarityCardWeights.Select(x => x.AbilityId.GetValueOrDefault()).ToList();
            var idAndAbility = ComplexAbilities.ToList();
            List<Ability> abilities = new List<Ability>();

            // Output follows the static ability order, and each ability is added at most once even
            // if several weights name it.
            for (int i = 0; i < idAndAbility.Count; ++i)
            {
                if (tierAbilityIds.Contains(idAndAbility[i].Value.DbEntity.Id))
                {
                    abilities.Add(idAndAbility[i].Value.DbEntity);
                }
            }
            return abilities;
        }

        public bool IsTalentLocked(int talentId)
        {
            // True when no owned ability carries this id, including when the user owns nothing.
            // Example: owned ids {3, 5} give false for 5 and true for 4.
            return UserAbilities.All(x => x.AbilityId != talentId || x.AbilityId == null);
        }

        public List<UserAbility> GetAllUserTalents()
        {
            return UserAbilities.ToList();
        }

        public UserAbility GetUserAbility(Ability ability)
        {
            // First throws InvalidOperationException when the user does not own the ability,
            // whereas GetTalentByAbilityId returns null.
            return UserAbilities.First(a => a.AbilityId != null && a.AbilityId == ability.Id);
        }

        public Ability GetTalentEntity(UserAbility talent)
        {
            // A null AbilityId becomes 0; the error is logged only for a missing positive id, so 0
            // or negative ids fall through silently.
            int id = talent.AbilityId ?? 0;
            ComplexAbilities.TryGetValue(id, out var ability);
            if (ability == null && id > 0)
                Logger.Log(Logger.Level.Error, "Requested ability not found: " + id);
            // Never returns null: a missing ability yields a new placeholder entity named
            // NULL_ABILITY.
            return ability != null ? ability.DbEntity : new Ability
            {
                Name = "NULL_ABILITY"
            };
        }

        public int GetUpgradePrice(UserAbility talent)
        {
            // The price is the CoinsCost of the level that TalentsUtility.NextLevel derives from
            // the current UpgradeLevel.
            return TalentsUtility.NextLevel(GetTalentEntity(talent), talent.UpgradeLevel).CoinsCost;
        }

        public string GetCurrentClassName(int selectedClassId)
        {
            // First throws when no class has the given id.
            return _networkManager.Client.StaticData.Classes.Values.First(p => p.Id == selectedClassId).Name;
        }

        /// <summary>
        /// Listeners are notified first; equipping with reloadTalent true sends every outcome
        /// through the reload branch, so TalentReloaded fires instead of TalentEquipped and the
        /// ability is not marked viewed.
        /// </summary>
        public void ReplaceTalent(UserAbility talent, int sortToken = 0)
        {
            if (OnTalentReplaced != null)
            {
                OnTalentReplaced(talent, sortToken);
            }

            EquipTalent(talent, sortToken, true);
        }

        /// <summary>
        /// Two filtered subscriptions split the single server reply. Success without reload goes to
        /// the first; failure, or any reload, goes to the second. Whichever runs disposes the
        /// shared container, detaching both handlers from OnReceived.
        /// </summary>
        public void EquipTalent(UserAbility talent, int sortToken = 0, bool reloadTalent = false)
        {
            CompositeDisposable compositeDisposable = new CompositeDisposable();

            MasterService masterService = _networkManager.Client.MasterService;
            IOperationResult<bool> equippingResult = masterService.SetAbilityEquipped(talent, true, sortToken);

            var observable = Observable.FromEvent<IOperationResult<bool>>(h => equippingResult.OnReceived += h, h => equippingResult.OnReceived -= h)
                .Select(res => res.HasResult && res.Result);

            // talent.AbilityId.Value is read here, so this branch throws if the talent has no
            // ability id.
            observable.Where(success => success && !reloadTalent)
                      .Subscribe(_ =>
                {
                    EquipementResultLog(talent, true);

                    // TalentEquipped is gated by the flag that EquipRandomTalents clears; the flag
                    // is read when the reply arrives, not when the request is sent.
                    if (_isNeedToRaiseEvent)
                    {
                        TalentEquipped.OnNext(talent);
                    }

                    masterService.SetAbilityViewed(talent.AbilityId.Value);
                    compositeDisposable.Dispose();
                })
                      .AddTo(compositeDisposable);

            // Logs with the real success flag but pushes TalentReloaded in every case, so views
            // refresh even after a failed equip.
            observable.Where(success => !success || reloadTalent)
                      .Subscribe(success =>
                      {
                          EquipementResultLog(talent, success);

                          TalentReloaded.OnNext(talent);
                          compositeDisposable.Dispose();
                      })
                      .AddTo(compositeDisposable);
        }

        public void SwapTalents(UserAbility replacement, UserAbility replaceble)
        {
            // Listeners hear of the swap before the check below, so they are told even when no
            // request is sent.
            if (OnTalentsSwaped != null)
            {
                OnTalentsSwaped(replacement, replaceble);
            }

            // failsafe
            if (replaceble.IsSelected == false && replacement.IsSelected == false)
            {
                // When neither talent sits in a slot there is nothing to swap, and no request is
                // made.
                return;
            }

            CompositeDisposable compositeDisposable = new CompositeDisposable ();

            var swapResult = _networkManager.Client.MasterService.SlotSwapAbilities(replacement, replaceble);

            // One subscription handles both outcomes; the tutorial analytics call and both
            // TalentReloaded pushes happen whatever the result, replaceble first.
            Observable.FromEvent<IOperationResult<bool>>(h => swapResult.OnReceived += h, h => swapResult.OnReceived -= h)
                      .Select(res => res.HasResult && res.Result)
                      .Subscribe(success =>
            {
                LogTalentsReplacement(replacement, replaceble, success);
                _analyticsManager.TutorialEvent.TalentsSwapped();

                TalentReloaded.OnNext(replaceble);
                TalentReloaded.OnNext(replacement);

                compositeDisposable.Dispose ();
            })
                      .AddTo(compositeDisposable);
        }

        /// <summary>
        /// Only logs the outcome: no subject is pushed. The handler is added with += and never
        /// removed, and res.Result is read without checking HasResult.
        /// </summary>
        public void UnequipTalent(UserAbility talent)
        {
            MasterService masterService = _networkManager.Client.MasterService;
            IOperationResult<bool> myResult = masterService.SetAbilityEquipped(talent, false);

            myResult.OnReceived += res =>
            {
                if (res.Result)
                {
                    Logger.Log<TalentService>("UnequipTalent -> Unequip talent " + GetTalentEntity(talent).Name + " successfull");
                }
                else
                {
                    Logger.Log<TalentService>(Logger.Level.Error, "UnequipTalent -> Equip talent failed, " + GetTalentEntity(talent).Name + " (E4401)");
                }
            };
        }

        /// <summary>
        /// Upgrades go through the purchase flow with an AbilityUpgradeAdapter; success needs
        /// Result to be non-null and true.
        /// </summary>
        public void UpgradeTalent(UserAbility talent)
        {
            AbilityUpgradeAdapter productAdapter = new AbilityUpgradeAdapter(talent);

            _networkManager.Client.MasterService.Purchase(productAdapter).OnCompleted += tr =>
            {
                bool successfull = tr.Result.HasValue && tr.Result.Value;
                if (successfull)
                {
                    // The missing-id check runs only after the server has reported success, and
                    // returns before any message, event or analytics call.
                    if (talent.AbilityId == null)
                    {
                        Logger.Log<TalentService>(Logger.Level.Error, "Upgrade talent failed,  has no AbilityId" + GetTalentEntity(talent).Name + " (E4401)");
                        return;
                    }
                    ((IMessageBusPoster)MessageBus.Global).Post(this, new UserUpgradeCardMessage());

                    // Subscribers get the instance re-fetched from the user's ability list by id
                    // rather than the passed one; this is null if no match exists.
                    TalentUpgraded.OnNext(GetTalentByAbilityId(talent.AbilityId.Value));

                    _analyticsManager.TalentsEvent.TalentUpgrade(talent);
                    _analyticsManager.StoreEvent.TalentUpgrade(talent);

                    Logger.Log<TalentService>("Upgrade talent " + GetTalentEntity(talent).Name + " successfull");
                }
                else
                {
                    Logger.Log<TalentService>(Logger.Level.Error, "Upgrade talent failed, " + GetTalentEntity(talent).Name + " (E4401)");
                }
            };
        }

        public bool EnoughCoinsForUpgradeTalent(UserAbility talent)
        {
            // Compares the player's coins with the next level's coin cost; card requirements are
            // checked separately in CanBeUpgraded.
            return _gameCurrency.HasEnough(Currency.Coin, GetUpgradePrice(talent));
        }

        public Ability GetAbilityById(int abilityId)
        {
            // Returns null for unknown ids, unlike GetTalentEntity, which returns a placeholder.
            return ComplexAbilities.ContainsKey(abilityId) ? ComplexAbilities[abilityId].DbEntity : null;
        }

        public UserAbility GetTalentByAbilityId(int abilityId)
        {
            // Reads the same list as UserAbilities; returns null when the user does not own the
            // ability.
            return _networkManager.Client.User.DbEntity.Abilities.FirstOrDefault(a => a.AbilityId != null && a.AbilityId == abilityId);
        }

        public string GetTalentName(UserAbility userAbility)
        {
            // A null ability stands for an unfilled slot and is labelled as such rather than
            // looked up.
            if (userAbility == null)
            {
                return "Empty Slot";
            }

            var ability = GetTalentEntity(userAbility);
            if (ability != null)
            {
                return ability.Name;
            }
            else
            {
                Debug.LogError($"Talent wasn't found for userAbility {userAbility.AbilityId}");
                return string.Empty;
            }
        }

        private void LogTalentsReplacement(UserAbility replacement, UserAbility replaceble, bool success)
        {
            LogTalentsReplacement<TalentService>(replacement, replaceble, success);
        }

        /// <summary>
        /// Success is logged under T's logger, while failure is always logged at Error level under
        /// TalentService.
        /// </summary>
        public void LogTalentsReplacement<T>(UserAbility replacement, UserAbility replaceble, bool success)
            where T : class
        {
            string log;

            var replacementName = GetTalentName(replacement);
            var replaceableName = GetTalentName(replaceble);

            if (success)
            {
                log = $"SwapTalents -> replacement talent {replacementName} with sort token {replacement.ClientSortToken}, <-> replaceble talent {replaceableName} with sort token {replaceble.ClientSortToken}";
                Logger.Log<T>(log);
            }
            else
            {
                log = $"SwapTalents -> failed to replace {replacementName} with {replaceableName}";
                Logger.Log<TalentService>(Logger.Level.Error, log);
            }
        }

        /// <summary>
        /// Shared by both EquipTalent branches, which is why a reload is logged as success or
        /// failure from the reply.
        /// </summary>
        void EquipementResultLog(UserAbility ability, bool success)
        {
            string abilityName = GetTalentName(ability);
            if (success)
            {
                Logger.Log<TalentService>("EquipTalent -> Equip talent " + abilityName + " successfull");
            }
            else
            {
                Logger.Log<TalentService>(Logger.Level.Error, "EquipTalent -> Equip talent failed, " + abilityName + " (E4401)");
            }
        }

        /// <summary>
        /// Clears the event flag until SetNeedToRaiseEvent(true), then sends equip requests for up
        /// to DECK_SIZE owned talents per character, in dictionary order, with sort tokens 0 to 4.
        /// </summary>
        public void EquipRandomTalents()
        {
            _isNeedToRaiseEvent = false;
            Iesi.Collections.Generic.ISet<Character> characters = _networkManager.Client.User.DbEntity.Characters;

            foreach (var character in characters)
            {
                var talents = GetUnlockedTalentsForClass(character.PublicInfo.ClassId);

                var j = 0;
                foreach (var kvp in talents)
                {
                    EquipTalent(kvp.Value, j, false);

                    ++j;

                    // Example: with 7 unlocked talents for a class, tokens 0 to 4 are sent and the
                    // last two are skipped.
                    if (j >= DECK_SIZE)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maximum number of talents EquipRandomTalents equips per character.
        /// </summary>
        private const int DECK_SIZE = 5;
        /// <summary>
        /// Gates only the TalentEquipped push in EquipTalent; other subjects are not affected.
        /// </summary>
        private bool _isNeedToRaiseEvent = true;

        public void SetNeedToRaiseEvent(bool value)
        {
            _isNeedToRaiseEvent = value;

            // Only re-enabling posts the reminder message; disabling just clears the flag.
            if (value)
            {
                ((IMessageBusPoster)MessageBus.Global).Post(this, new TalentReminderUpdateDataMessage());
            }
        }

        /// <summary>
        /// A universal ability counts as viewed when any owned ability sharing its universal name
        /// is viewed; otherwise the user ability's own flag decides.
        /// </summary>
        public bool IsViewed(UserAbility userAbility, Ability ability)
        {
            if (ability.IsUniversal)
            {
                return AnyUniversal(ability.Id, a => a.IsViewed);
            }

            return userAbility.IsViewed;
        }

        public List<int> CheckHeroTalentsForUpgrade(int heroId)
        {
            // The parameter is used as a class id, since CharacterTalents filters by class.
            var talents = CharacterTalents(heroId);

            return talents
                   .Where(a => CanBeUpgraded(a) && a.AbilityId != null)
                   .Select(a => a.AbilityId.Value)
                   .ToList();
        }

        public List<int> CheckHeroTalentsForUnlock(int heroId)
        {
            // First collects unviewed owned ids, then drops those whose universal group already
            // has a viewed copy. Example: ids 10 and 20 share a universal name, 10 is viewed and
            // 20 is not; 20 is collected, then removed.
            List<int> list = CharacterTalents(heroId)
                                .Where(a => a.IsViewed == false && a.AbilityId != null)
                                .Select(a => a.AbilityId.Value)
                                .ToList();

            list.RemoveAll(id => AnyUniversal(id, ability => ability.IsViewed));
            return list;
        }

        public List<int> CheckHeroTalentsForUnlock()
        {
            return CheckHeroTalentsForUnlock(SelectedClassId);
        }

        public bool CanBeUpgraded(UserAbility userAbility)
        {
            var ability = GetTalentEntity(userAbility);

            // Needs a next level and at least its CardsCost in cards. Example: 8 cards against a
            // cost of 10 gives false, and 10 cards gives true. Coins are not checked.
            return ability.HasNextLevel(userAbility) && !(userAbility.Cards < ability.NextLevel(userAbility).CardsCost);
        }

        public void SetUserAbilityViewed(int abilityId, Action onSucces, Action onFail = null)
        {
            // On success the message is posted before onSucces runs; both callbacks may be null.
            _networkManager.Client.MasterService.SetAbilityViewed(abilityId).OnReceived += res =>
            {
                if (res.HasResult && res.Result)
                {
                    ((IMessageBusPoster)MessageBus.Global).Post(this, new UserShowNewTalentMessage());

                    onSucces?.Invoke();
                }
                else
                {
                    onFail?.Invoke();
                }
            };
        }

        /// <summary>
        /// Projects the static dictionary to entities on each enumeration.
        /// </summary>
        IEnumerable<Ability> AllAbilities => ComplexAbilities.Select(a => a.Value.DbEntity);

        IDictionary<int, ComplexAbilitySettings> ComplexAbilities => _networkManager.Client.StaticData.Abilities;

        IEnumerable<UserAbility> UserAbilities => _networkManager.Client.User.DbEntity.Abilities;

        /// <summary>
        /// Class of the currently selected character; the per-class overloads without an argument
        /// fall back to it.
        /// </summary>
        int SelectedClassId => _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId;

        IEnumerable<UserAbility> CharacterTalents(int classId)
        {
            return UserAbilities.Where(a => GetTalentEntity(a).Class.Id == classId);
        }

        /// <summary>
        /// Groups universal abilities by Name and tests the predicate on owned abilities in the
        /// same group, the given id included. Example: universal ids 10 and 20 named X and 30 named
        /// Y, so a call for 20 checks owned abilities 10 and 20. A non-universal id returns false.
        /// </summary>
        private bool AnyUniversal(int id, Func<UserAbility, bool> predicate)
        {
            string uniqueAbilityName;

            // The cache is rebuilt only while empty, so with no universal abilities in the static
            // data it is rescanned on every call.
            if (_universalTalenstMap.Count == 0)
            {
                foreach (var talent in AllAbilities.Where(a => a.IsUniversal))
                {
                    _universalTalenstMap.Add(talent.Id, talent.Name);
                }
            }

            if (!_universalTalenstMap.TryGetValue(id, out uniqueAbilityName))
            {
                return false;
            }

            var ids = _universalTalenstMap.Where(p => p.Value == uniqueAbilityName).Select(p => p.Key);

            return UserAbilities.Any(a => a.AbilityId != null && ids.Contains(a.AbilityId.Value) && predicate.Invoke(a));
        }
    }
}
