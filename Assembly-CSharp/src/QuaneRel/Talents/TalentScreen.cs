/*
 * Drives the talent screen's bindable data: a fixed row of five deck slots and a collection list
 * of talent contexts, filled from TalentService data and kept in step with its events. Configure
 * must run once the injected properties are set, because it subscribes through TalentMoveManager,
 * refills deck and collection, loads the hero sprite and returns to collection mode. Each service
 * event rewrites slot data and hands the source and target slots to TalentMoveManager, whose
 * MoveFinished streams clear swap flags and switch back to collection mode. A deck slot is found
 * by its sort token, used as its list index, and the collection is ordered with unlocked talents
 * first, each group by name.
 */
using System;
using System.Linq;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Shared;
using QuaneRel.Utils;
using Ninject;
using UniRx;
using System.Collections.Generic;
using IoC;
using QuaneRel.Context;
using SimpleLogger;
using UnityClient.Messaging;
using UnityClient.UI;

namespace QuaneRel.Talents
{
    /// <summary>
    /// Registers itself in Ioc when constructed and unregisters in Dispose; its Property,
    /// Collection and VariableContext members are what the EZData bindings read.
    /// </summary>
    public class TalentScreen : EZData.Context, IDisposable, UnityClient.UI.IVisibleProperty
    {
        /// <summary>
        /// Stored as an int in CurrentModeProperty, so Replacing is 0 and Collection is 1 by
        /// declaration order.
        /// </summary>
        public enum Mode
        {
            Replacing,
            Collection
        }

        /// <summary>
        /// Number of deck slots; slot i gets sort token i from Add, and equipped talents are placed
        /// by using that token as the index.
        /// </summary>
        private const int DECK_CAPACITY = 5;
        /// <summary>
        /// Size the collection is topped back up to, not an upper bound: equipped talents remove
        /// slots and AddTalentsInCollection can push the count past it.
        /// </summary>
        private const int COLLECTION_CAPACITY = 19;
        /// <summary>
        /// Holds every Rx subscription made in Subscribe; Clear in Unsubscribe disposes them but
        /// leaves the container usable for the next Configure.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly TalentService _talentService;
        private readonly IWindowsHandler _windowsHandler;
        private readonly IKernel _kernel;

        /// <summary>
        /// Deck index of the slot a talent left when moved between deck slots, read later by
        /// ClearOldTalentData once the move animation ends.
        /// </summary>
        private int _clearSlotNum;
        /// <summary>
        /// Pending deferred deselect; each scheduled callback disposes this field itself, and
        /// Unsubscribe disposes whatever is still pending.
        /// </summary>
        private IDisposable _deselectDisposable = Disposable.Empty;
        private readonly Property<int> _privateAverageManaProperty = new Property<int>();

        public Property<int> AverageManaProperty
        {
            get { return _privateAverageManaProperty; }
        }

        public int AverageMana
        {
            get { return AverageManaProperty.GetValue(); }
            set { AverageManaProperty.SetValue(value, false); }
        }
        private readonly Collection<InteractableTalentContext> _privateDeckTalents = new Collection<InteractableTalentContext>();

        public Collection<InteractableTalentContext> DeckTalents
        {
            get { return _privateDeckTalents; }
        }
        private readonly Collection<InteractableTalentContext> _privateCollectionTalents = new Collection<InteractableTalentContext>();

        public Collection<InteractableTalentContext> CollectionTalents
        {
            get { return _privateCollectionTalents; }
        }
        public readonly VariableContext<InteractableTalentContext> ReplacingTalentEzVariableContext = new VariableContext<InteractableTalentContext>(null);

        [Inject]
        public InteractableTalentContext ReplacingTalent
        {
            get { return ReplacingTalentEzVariableContext.Value; }
            set { ReplacingTalentEzVariableContext.Value = value; }
        }
        /// <summary>
        /// Starts at 1, which is Mode.Collection.
        /// </summary>
        private readonly Property<int> _privateCurrentModeProperty = new Property<int>(1);

        public Property<int> CurrentModeProperty
        {
            get { return _privateCurrentModeProperty; }
        }

        public int CurrentMode
        {
            get { return CurrentModeProperty.GetValue(); }
            set { CurrentModeProperty.SetValue(value, false); }
        }
        public readonly VariableContext<UpgradeTalentPopup> UpgradeTalentPopupEzVariableContext = new VariableContext<UpgradeTalentPopup>(null);

        [Inject]
        public UpgradeTalentPopup UpgradeTalentPopup
        {
            get { return UpgradeTalentPopupEzVariableContext.Value; }
            set { UpgradeTalentPopupEzVariableContext.Value = value; }
        }
        public readonly VariableContext<TalentInfoPopup> TalentInfoPopupEzVariableContext = new VariableContext<TalentInfoPopup>(null);

        [Inject]
        public TalentInfoPopup TalentInfoPopup
        {
            get { return TalentInfoPopupEzVariableContext.Value; }
            set { TalentInfoPopupEzVariableContext.Value = value; }
        }
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value, false); }
        }
        private readonly Property<UnityEngine.Sprite> _privateIconProperty = new Property<UnityEngine.Sprite>();

        public Property<UnityEngine.Sprite> IconProperty
        {
            get { return _privateIconProperty; }
        }

        public UnityEngine.Sprite Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value, false); }
        }
        public readonly VariableContext<TalentMoveManager> TalentMoveManagerEzVariableContext = new VariableContext<TalentMoveManager>(null);

        [Inject]
        public TalentMoveManager TalentMoveManager
        {
            get { return TalentMoveManagerEzVariableContext.Value; }
            set { TalentMoveManagerEzVariableContext.Value = value; }
        }
        public readonly VariableContext<UserCurrencyContext> UserCurrencyContext = new VariableContext<UserCurrencyContext>(null);

        [Inject]
        public UserCurrencyContext UserCurrency
        {
            get { return UserCurrencyContext.Value; }
            set { UserCurrencyContext.Value = value; }
        }

        /// <summary>
        /// Only sets fields and builds the slot contexts; the [Inject] properties are not yet used
        /// here, so subscriptions are left to Configure.
        /// </summary>
        public TalentScreen(TalentService talentService, IWindowsHandler windowsHandler, IKernel kernel)
        {
            _talentService = talentService;
            _windowsHandler = windowsHandler;
            _kernel = kernel;

            // Makes this instance reachable through Ioc until Dispose calls Unregister.
            Ioc.Register(this);
            // On a fresh instance both collections are empty, so these calls create 5 deck
            // contexts and 19 collection contexts through the kernel.
            InitTalentDeck();
            InitCollection();
        }

        /// <summary>
        /// Unregisters first, then drops Rx subscriptions, the pending deselect and the two service
        /// event handlers.
        /// </summary>
        public void Dispose()
        {
            Ioc.Unregister<TalentScreen>();
            Unsubscribe();
        }

        /// <summary>
        /// Calling Unsubscribe first lets Configure run more than once without attaching each
        /// handler twice.
        /// </summary>
        private void Subscribe()
        {
            Unsubscribe();

            // Schedules a deselect of every slot, so stale selection from a previous visit is
            // cleared after the screen has been filled.
            DeselectAll();

            _talentService.TalentInfoOpened.Subscribe(OpenTalentInfo).AddTo(_disposables);
            _talentService.TalentSelected.Subscribe(TalentSelected).AddTo(_disposables);
            _talentService.ChosenForReplaceTalent.Subscribe(ChosenForReplaceTalent).AddTo(_disposables);
            _talentService.TalentEquipped.Subscribe(EquippedTalent).AddTo(_disposables);
            _talentService.TalentUpgraded.Subscribe(TalentUpgraded).AddTo(_disposables);
            _talentService.NewTalentsReceived.Subscribe(AddTalentsInCollection).AddTo(_disposables);
            _talentService.TalentReloaded.Subscribe(TalentReloaded).AddTo(_disposables);
            // Plain C# events, not Rx streams, so they are not in _disposables and Unsubscribe
            // must remove them by hand.
            _talentService.OnTalentsSwaped += OnTalentsSwaped;
            _talentService.OnTalentReplaced += OnTalentReplaced;

            // Either the replacing or the replaceable move ending runs OnMovementFinished with the
            // moved talent, or null for an empty slot.
            TalentMoveManager.ReplacingTalent.MoveFinished.Subscribe(OnMovementFinished).AddTo(_disposables);
            TalentMoveManager.ReplacableTalent.MoveFinished.Subscribe(OnMovementFinished).AddTo(_disposables);
        }

        /// <summary>
        /// Also called from Dispose; the null check guards only the event removal, while the
        /// disposables are always cleared.
        /// </summary>
        private void Unsubscribe()
        {
            _disposables.Clear();
            _deselectDisposable.Dispose();
            if (_talentService == null)
            {
                return;
            }

            _talentService.OnTalentsSwaped -= OnTalentsSwaped;
            _talentService.OnTalentReplaced -= OnTalentReplaced;
        }

        /// <summary>
        /// Order matters: Subscribe needs TalentMoveManager set, InitTalents fills the slots the
        /// handlers will touch, and SetCollectionMode resets the service's chosen-talent values
        /// last.
        /// </summary>
        public void Configure(int selectedClassId)
        {
            Subscribe();
            InitTalents();

            //set hero sprite
            LoadHeroSprite(selectedClassId);
            // set default mode
            SetCollectionMode();
            UserCurrency.Configure();
        }

        /// <summary>
        /// Fills the deck from the equipped talents and then the collection from all talents of the
        /// class, using the unlocked and equipped sets to decide each slot's state.
        /// </summary>
        public void InitTalents()
        {
            var equippedTalents = _talentService.GetEquippedTalentsForClass();
            InitEquipedTalents(equippedTalents);

            var unlockedTalents = _talentService.GetUnlockedTalentsForClass();
            var allTalents = _talentService.GetAllTalentsForClass();
            InitTalentCollection(equippedTalents, unlockedTalents, allTalents);

            Logger.Log<TalentScreen>("InitTalents -> equippedTalents count = " + equippedTalents.Count + ", allTalents count = " + unlockedTalents.Count);
        }

        /// <summary>
        /// Rebuilds the screen from fresh service data without re-subscribing; unlike InitTalents
        /// it posts TalentCollectionSortedMessage afterwards.
        /// </summary>
        public void UpdateTalents()
        {
            // Resets the five deck slots to empty before equipped talents are written back into
            // them.
            InitTalentDeck();
            Dictionary<int, UserAbility> equippedTalents = _talentService.GetEquippedTalentsForClass();
            EquippedTalentsDataSet(equippedTalents);

            var unlockedTalents = _talentService.GetUnlockedTalentsForClass();
            var allTalents = _talentService.GetAllTalentsForClass();
            // Tops the collection back up to 19, for example from 16 after three equipped talents
            // removed their slots on the last fill.
            InitCollection();
            CollectionTalentsDataSet(equippedTalents, unlockedTalents, allTalents);
            MessageBus.Global.Post(this, new TalentCollectionSortedMessage());
            UnityEngine.Debug.LogFormat($"[TalentScreen] Update Talents - OK");
        }
        public void LoadHeroSprite(int selectedClassId)
        {
            Icon = TextureLoader.LoadHeroBigSprite(selectedClassId); ;
        }
        private void InitEquipedTalents(Dictionary<int, UserAbility> equippedTalents)
        {
            InitTalentDeck();
            EquippedTalentsDataSet(equippedTalents);
            
        }
        /// <summary>
        /// Each equipped UserAbility is written into the deck slot whose index equals its
        /// ClientSortToken; slots no talent points at keep the Empty flag set by InitTalentDeck.
        /// </summary>
        private void EquippedTalentsDataSet(Dictionary<int, UserAbility> equippedTalents)
        {
            List<UserAbility> userAbilities = new List<UserAbility>(equippedTalents.Values);
            for (int i = 0; i < userAbilities.Count; i++)
            {
                Logger.Log<TalentScreen>("InitEquipedTalents -> Init talent into deck " + GetTalentName(userAbilities[i]) + ", sort token = " + userAbilities[i].ClientSortToken);
                // GetItem takes the sort token as an index, so this depends on deck tokens being 0
                // to 4 as assigned in InitTalentDeck.
                DeckTalents.GetItem(userAbilities[i].ClientSortToken).SetDataUnlocked(userAbilities[i]);
            }

            // Recomputed after all slots are written so the average sees the whole deck.
            UpdateAvgManaCost();
        }

        /// <summary>
        /// The first call creates the slots; later calls reuse the same five contexts and only
        /// reset their Empty and InDeck flags.
        /// </summary>
        private void InitTalentDeck()
        {
            if (DeckTalents.ItemsCount == 0)
            {
                for (var i = 0; i < DECK_CAPACITY; i++)
                {
                    InteractableTalentContext interactableTalent = _kernel.Get<InteractableTalentContext>();
                    interactableTalent.Empty = true;
                    interactableTalent.InDeck = true;
                    // Add returns the token stored on the slot, which later lookups compare with
                    // UserAbility.ClientSortToken.
                    int sortToken = DeckTalents.Add(interactableTalent);
                    interactableTalent.SortToken = sortToken;
                }
            }
            else
            {
                // Reuse path: resetting flags keeps the same objects, so bindings and the move
                // manager's references to them stay valid.
                for (var i = 0; i < DECK_CAPACITY; i++)
                {
                    DeckTalents.GetItem(i).Empty = true;
                    DeckTalents.GetItem(i).InDeck = true;
                }
            }
        }

        private void InitTalentCollection(Dictionary<int, UserAbility> equippedTalents, Dictionary<int, UserAbility> unlockedTalents,
            Dictionary<int, Ability> allTalents)
        {
            InitCollection();
            CollectionTalentsDataSet(equippedTalents, unlockedTalents, allTalents);
        }
        /// <summary>
        /// Walks allTalents in dictionary order and writes into collection slots from index 0;
        /// index advances only when a slot is filled.
        /// </summary>
        private void CollectionTalentsDataSet(Dictionary<int, UserAbility> equippedTalents, Dictionary<int, UserAbility> unlockedTalents,
            Dictionary<int, Ability> allTalents)
        {
            // Example with 19 slots and 19 talents of which 3 are equipped: 16 slots get filled
            // and 3 are removed, leaving 16 items.
            int index = 0;
            foreach (KeyValuePair<int, Ability> pair in allTalents)
            {
                if (unlockedTalents.ContainsKey(pair.Key))
                {
                    UserAbility userAbilityTalent = unlockedTalents[pair.Key];
                    if (!equippedTalents.ContainsKey(pair.Key))
                    {
                        Logger.Log<TalentScreen>("InitTalentCollection -> Add talent into collection " + GetTalentName(userAbilityTalent));
                        CollectionTalents.GetItem(index).SetDataUnlocked(userAbilityTalent);
                        index++;
                        continue;
                    }

                    Logger.Log<TalentScreen>("InitTalentCollection -> Remove talent from collection because it is equipped " + pair.Value.Name);
                    // Removes the slot at the current index, which has not been filled yet, so an
                    // equipped talent takes no place in the collection.
                    CollectionTalents.Remove(index);
                }
                else
                {
                    Logger.Log<TalentScreen>("InitTalentCollection -> Add locked talent into collection " + pair.Value.Name);
                    CollectionTalents.GetItem(index).SetDataLocked(pair.Value);
                    index++;
                }
            }

            // Sorting runs on the filled slots, moving unlocked talents in front of locked ones
            // and then ordering each group by name.
            SortCollectionTalents();
        }

        /// <summary>
        /// The first block builds all 19 slots on an empty collection; the second only adds slots
        /// when the count is below 19, since a larger count makes its loop run zero times.
        /// </summary>
        private void InitCollection()
        {
            if (CollectionTalents.ItemsCount == 0)
            {
                for (var i = 0; i < COLLECTION_CAPACITY; i++)
                {
                    InteractableTalentContext interactableTalent = _kernel.Get<InteractableTalentContext>();
                    CollectionTalents.Add(interactableTalent);
                }
            }

            // Reached with a nonzero count after equipped talents removed slots, for example 16,
            // so three fresh contexts are appended.
            if (CollectionTalents.ItemsCount != COLLECTION_CAPACITY)
            {
                for (int i = CollectionTalents.ItemsCount; i < COLLECTION_CAPACITY; i++)
                {
                    InteractableTalentContext interactableTalent = _kernel.Get<InteractableTalentContext>();
                    CollectionTalents.Add(interactableTalent);
                }
            }
        }

        /// <summary>
        /// Works by copying talent data between slots, not by moving the context objects, so each
        /// slot keeps its own bindings.
        /// </summary>
        private void SortCollectionTalents()
        {
            // locking sorting
            for (int i = 0; i < CollectionTalents.Count; i++)
            {
                bool locked = !CollectionTalents.GetItem(i).Talent.Locked;
                // if this talent is not locked
                if (locked)
                {
                    // Example: locked a, unlocked b, locked c, unlocked d; b swaps with slot 0,
                    // then d swaps with the first locked slot, now 1, giving b, d, then the locked
                    // ones.
                    for (int j = 0; j < CollectionTalents.Count - 1; j++)
                    {
                        // find first locked talent placed before this unlocked one
                        if (CollectionTalents.GetItem(j).Talent.Locked && j < i)
                        {
                            // make swap one to another
                            SortTalentSwap(i, j);
                            break;
                        }
                    }
                }
            }

            // alphabetical sorting
            List<string> unlockedTalentName = new List<string>();
            // Names are read after the first pass, so the two lists match the unlocked-then-locked
            // layout used by the alphabetical pass.
            List<string> lockedTalentName = new List<string>();
            for (int i = 0; i < CollectionTalents.Count; i++)
            {
                if (CollectionTalents.GetItem(i).Talent.Locked)
                {
                    lockedTalentName.Add(CollectionTalents.GetItem(i).Talent.Name);
                    continue;
                }

                unlockedTalentName.Add(CollectionTalents.GetItem(i).Talent.Name);
            }

            AlphabeticalTalentSort(unlockedTalentName, lockedTalentName);
        }

        /// <summary>
        /// Called with from as an unlocked slot and to as an earlier locked one; from is given the
        /// Ability held at to and to is given unlocked data.
        /// </summary>
        private void SortTalentSwap(int from, int to)
        {
            InteractableTalentContext tempTalent = CollectionTalents.GetItem(from);
            CollectionTalents.GetItem(from).SetDataLocked(CollectionTalents.GetItem(to).Talent.Ability);
            CollectionTalents.GetItem(to).SetDataUnlocked(tempTalent.Talent.UserAbility);
        }

        /// <summary>
        /// A selection-style sort: the i-th name in sorted order is swapped into slot i, unlocked
        /// names into slots 0 onward and locked names from the number of unlocked names onward.
        /// </summary>
        private void AlphabeticalTalentSort(List<string> unlockedTalentNames, List<string> lockedTalentNames)
        {
            // List<string>.Sort uses the default string comparer; names that are equal fall into
            // adjacent places.
            unlockedTalentNames.Sort();
            for (int i = 0; i < unlockedTalentNames.Count; i++)
            {
                for (int j = 0; j < CollectionTalents.Count; j++)
                {
                    // Only a match after slot i is moved, so a name already at slot i, or placed
                    // earlier, is left alone; the break moves just the first match.
                    if (CollectionTalents.GetItem(j).Talent.Name.Equals(unlockedTalentNames[i]) && j > i)
                    {
                        UnlockedTalentSwap(j, i);
                        break;
                    }
                }
            }

            lockedTalentNames.Sort();
            for (int i = 0; i < lockedTalentNames.Count; i++)
            {
                for (int j = 0; j < CollectionTalents.Count; j++)
                {
                    if (CollectionTalents.GetItem(j).Talent.Name.Equals(lockedTalentNames[i]) && j > i)
                    {
                        // Locked talents go after the unlocked block; with 12 unlocked names,
                        // locked name 0 targets slot 12.
                        LockedTalentSwap(j, unlockedTalentNames.Count + i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the Ability data of two locked slots through a local, since the first write would
        /// otherwise lose the value at from.
        /// </summary>
        private void LockedTalentSwap(int from, int to)
        {
            var talent = CollectionTalents.GetItem(from).Talent.Ability;
            CollectionTalents.GetItem(from).SetDataLocked(CollectionTalents.GetItem(to).Talent.Ability);
            CollectionTalents.GetItem(to).SetDataLocked(talent);
        }

        /// <summary>
        /// Same swap as LockedTalentSwap, using the unlocked UserAbility data.
        /// </summary>
        private void UnlockedTalentSwap(int from, int to)
        {
            var talent = CollectionTalents.GetItem(from).Talent.UserAbility;
            CollectionTalents.GetItem(from).SetDataUnlocked(CollectionTalents.GetItem(to).Talent.UserAbility);
            CollectionTalents.GetItem(to).SetDataUnlocked(talent);
        }

        /// <summary>
        /// Finds the context showing the selected ability, starts a pickup on it and, one frame
        /// later, deselects every other slot.
        /// </summary>
        private void TalentSelected(Ability talent)
        {
            Logger.Log<TalentScreen>("TalentSelected -> talent " + talent.Name);

            InteractableTalentContext selectedTalent = null;
            for (var i = 0; i < DeckTalents.ItemsCount; i++)
            {
                InteractableTalentContext deckTalent = DeckTalents.GetItem(i);
                if (deckTalent.Empty)
                    continue;
                if (deckTalent.Talent.Ability.Id == talent.Id)
                {
                    selectedTalent = deckTalent;
                    break;
                }
            }


            // Runs even after a deck match, so a collection slot with the same ability id wins;
            // this loop does not skip empty slots.
            for (var i = 0; i < CollectionTalents.ItemsCount; i++)
            {
                InteractableTalentContext collectionTalent = CollectionTalents.GetItem(i);
                if (collectionTalent.Talent.Ability.Id == talent.Id)
                {
                    selectedTalent = collectionTalent;
                    break;
                }
            }

            // Gets null when no slot shows the ability.
            TalentMoveManager.InitTalentPickup(selectedTalent);
            // TimerFrame(0) on the Update loop defers the deselect to a later frame, so it acts on
            // selection state set during this one.
            _deselectDisposable = Observable.TimerFrame(0, FrameCountType.Update).Subscribe(_ =>
                                                                                            {
                                                                                                DeselectAllExcept(talent);
                                                                                                _deselectDisposable.Dispose();
                                                                                            });
        }

        /// <summary>
        /// Fed by the ChosenForReplaceTalent stream; a null value means no talent is chosen and the
        /// screen returns to collection mode.
        /// </summary>
        private void ChosenForReplaceTalent(UserAbility talent)
        {
            if (talent == null)
            {
                SetCollectionMode();
                return;
            }

            Logger.Log<TalentScreen>("ChosenForReplaceTalent -> talent " + GetTalentName(talent));
            // The collection is searched before the deck, and only unlocked, non-empty slots
            // match; if neither has the talent, nothing changes.
            InteractableTalentContext allTalentTalent = CollectionTalents.Items.FirstOrDefault(c => ContextHasTalent(c, talent));
            if (allTalentTalent != null)
            {
                SetReplacingMode(allTalentTalent);
                return;
            }

            InteractableTalentContext equippedTalent = DeckTalents.Items.FirstOrDefault(c => ContextHasTalent(c, talent));
            if(equippedTalent != null)
            {
                SetReplacingMode(equippedTalent);
            }
        }

        /// <summary>
        /// Runs when the service equips a talent into the deck slot whose sort token is
        /// talent.ClientSortToken, coming either from the collection or from another deck slot.
        /// </summary>
        private void EquippedTalent(UserAbility talent)
        {
            Logger.Log<TalentScreen>("EquippedTalent -> talent  " + GetTalentName(talent));
            Logger.Log<TalentScreen>("EquippedTalent -> talent sort token " + talent.ClientSortToken);

            // First throws if no deck slot carries that token.
            InteractableTalentContext equippedTalent = DeckTalents.Items.First(t => t.SortToken == talent.ClientSortToken);
            // A negative index means the talent is not in the collection, so it was moved from
            // another deck slot.
            int replacbaleIndex = CollectionTalents.Items.IndexOf(c => ContextHasTalent(c, talent));

            TalentMoveManager.SetReplacableTalent(equippedTalent);

            bool canSwapWithUnlockedTalent = replacbaleIndex >= 0;

            // From the collection: a filled target slot sends its old talent back into the freed
            // collection slot, while an empty target slot lets the collection slot be removed.
            if (canSwapWithUnlockedTalent)
            {
                if (!equippedTalent.Empty)
                {
                    CollectionTalents.GetItem(replacbaleIndex).SetDataUnlocked(equippedTalent.Talent.UserAbility);
                }
                else
                {
                    CollectionTalents.Remove(replacbaleIndex);
                }
            }
            else
            {
                _clearSlotNum = DeckTalents.Items.IndexOf(c => ContextHasTalent(c, talent));
                // ClearOldTalentData is added here and never removed in this class; TalentMoveManager
                // clears OnTalentMoved after it fires, so it runs once, when this move ends.
                TalentMoveManager.OnTalentMoved += ClearOldTalentData;
            }
            // Target slot is filled before SwapTalents, so the move animation ends with the new
            // data already in place.
            equippedTalent.SetDataUnlocked(talent);
            TalentMoveManager.SwapTalents();
            UpdateAvgManaCost();
        }

        /// <summary>
        /// Empties the deck slot recorded in _clearSlotNum; the null checks leave the deck
        /// untouched when there is no slot to clear.
        /// </summary>
        private void ClearOldTalentData()
        {
            if(DeckTalents == null)
            {
                return;
            }

            // Uses the index stored when the move started, not a fresh search, because by now the
            // talent is also shown in its new slot.
            InteractableTalentContext talentContext = DeckTalents.GetItem(_clearSlotNum);
            if (talentContext != null)
            {
                DeckTalents.GetItem(_clearSlotNum).SetEmpty();
            }
        }

        /// <summary>
        /// Writes 0 first, so a deck with no active non-empty talents shows an average of 0.
        /// </summary>
        private void UpdateAvgManaCost()
        {
            Logger.Log<TalentScreen>("UpdateAvgManaCost");
            AverageMana = 0;
            // Only non-empty slots whose talent is active count toward the average.
            int[] nonEmptyTalentsCosts = DeckTalents.Items.Where(c => !c.Empty && c.Talent.IsActive).Select(c => c.Talent.ManaCost).ToArray();
            if (nonEmptyTalentsCosts.Length == 0)
            {
                return;
            }

            // Rounded up: costs 3, 4 and 4 sum to 11, and 11 / 3 = 3.67 gives 4.
            AverageMana = UnityEngine.Mathf.CeilToInt((float)nonEmptyTalentsCosts.Sum() / nonEmptyTalentsCosts.Length);
        }

        /// <summary>
        /// Refreshes every slot showing the talent before configuring the popup with the upgraded
        /// data.
        /// </summary>
        private void TalentUpgraded(UserAbility talent)
        {
            Logger.Log<TalentScreen>("TalentUpgraded -> talent  " + GetTalentName(talent));

            TalentReloaded(talent);

            UpgradeTalentPopup.ConfigureUnlocked(talent);
        }

        /// <summary>
        /// Appends one new context per talent at the end without re-sorting, so the collection can
        /// grow past 19 until the next full fill.
        /// </summary>
        private void AddTalentsInCollection(List<UserAbility> talents)
        {
            Logger.Log<TalentScreen>("AddTalentsInCollection -> new talents amount  " + talents.Count);
            for (int i = 0; i < talents.Count; i++)
            {
                InteractableTalentContext interactableTalent = _kernel.Get<InteractableTalentContext>();
                interactableTalent.SetDataUnlocked(talents[i]);
                CollectionTalents.Add(interactableTalent);
            }
        }

        /// <summary>
        /// Refreshes the first unlocked, non-empty match in the deck and in the collection; locked
        /// slots are not updated.
        /// </summary>
        private void TalentReloaded(UserAbility talent)
        {
            Logger.Log<TalentScreen>("TalentReloaded -> talent  " + GetTalentName(talent));

            InteractableTalentContext equippedTalent = DeckTalents.Items.FirstOrDefault(c => ContextHasTalent(c, talent));
            if (equippedTalent != null)
            {
                equippedTalent.SetDataUnlocked(talent);
            }

            InteractableTalentContext collectionTalent = CollectionTalents.Items.FirstOrDefault(c => ContextHasTalent(c, talent));
            if (collectionTalent != null)
            {
                collectionTalent.SetDataUnlocked(talent);
            }
        }

        /// <summary>
        /// Moves a deck talent from the slot given by its ClientSortToken to the slot whose token
        /// is newSotrToken.
        /// </summary>
        private void OnTalentReplaced(UserAbility talent, int newSotrToken)
        {
            // Taken as the slot being left, before the talent is written anywhere.
            int oldSortToken = talent.ClientSortToken;
            InteractableTalentContext newTalent = DeckTalents.Items.First(c => c.SortToken == newSotrToken);
            newTalent.SetDataUnlocked(talent);
            TalentMoveManager.SetReplacableTalent(newTalent);

            var oldTalent = DeckTalents.Items.First(t => t.SortToken == oldSortToken);
            // Cleared after the new slot is filled, so both First lookups find their slot by token
            // rather than by talent.
            oldTalent.SetEmpty();

            TalentMoveManager.SwapTalents();
        }

        /// <summary>
        /// Exchanges the slots holding the two talents: the slot with replacable gets replacement
        /// and the slot with replacement gets replacable, each found by sort token in the deck or
        /// by ability id in the collection.
        /// </summary>
        private void OnTalentsSwaped(UserAbility replacement, UserAbility replacable)
        {
            // With neither talent selected nothing is animated: both move slots are cleared and
            // each talent is finished directly.
            if (!replacable.IsSelected && !replacement.IsSelected)
            {
                TalentMoveManager.ReplacableTalent.ClearData();
                TalentMoveManager.ReplacingTalent.ClearData();
                OnMovementFinished(replacement);
                OnMovementFinished(replacable);
                return;
            }

            _talentService.LogTalentsReplacement<TalentScreen>(replacement, replacable, true);

            // Uses replacable's token in the deck; First throws if no deck slot has it.
            InteractableTalentContext equippedTalent = DeckTalents.Items.First(c => c.SortToken == replacable.ClientSortToken);
            TalentMoveManager.SetReplacableTalent(equippedTalent);

            // Both places are found before any slot is rewritten; after the first write the
            // lookups would find the moved talent. IsTalentInDeck throws if a talent is in neither
            // list.
            bool isReplaceableTalentInDeck = IsTalentInDeck(replacement);
            bool isReplacingTalentInDeck = IsTalentInDeck(replacable);

            if (isReplacingTalentInDeck)
            {
                DeckTalents.Items.First(c => c.SortToken == replacable.ClientSortToken).SetDataUnlocked(replacement);
            }
            else
            {
                CollectionTalents.Items.First(c => ContextHasTalent(c, replacable)).SetDataUnlocked(replacement);
            }

            if (isReplaceableTalentInDeck)
            {
                DeckTalents.Items.First(c => c.SortToken == replacement.ClientSortToken).SetDataUnlocked(replacable);
            }
            else
            {
                CollectionTalents.Items.First(c => ContextHasTalent(c, replacement)).SetDataUnlocked(replacable);
            }

            // replace talents
            TalentMoveManager.SwapTalents();
            // The deck's set of talents may have changed, so its mana average is computed again.
            UpdateAvgManaCost();
        }

        /// <summary>
        /// Runs when a move animation ends: it clears Swap flags and collection selection, then
        /// returns to collection mode.
        /// </summary>
        private void OnMovementFinished(UserAbility talent)
        {
            // A null talent comes from an empty slot's move; only empty, draggable deck slots are
            // reset and the mode is left as it is.
            if (talent == null)
            {
                var emptyTalentSlots = DeckTalents.Items.Where(c => c.Empty && c.IsDraggable);
                foreach (var emptyTalentSlot in emptyTalentSlots)
                {
                    emptyTalentSlot.Swap(false);
                }

                return;
            }

            var replacableTalents = DeckTalents.Items.Where(c => ContextHasTalent(c, talent));
            foreach (var replacableTalent in replacableTalents)
            {
                replacableTalent.Swap(false);
            }

            // Every collection slot is deselected, and only slots showing the talent have their
            // Swap flag cleared.
            for (var i = 0; i < CollectionTalents.ItemsCount; i++)
            {
                var collectionTalent = CollectionTalents.GetItem(i);
                collectionTalent.Selected = false;
                if (ContextHasTalent(collectionTalent, talent))
                {
                    CollectionTalents.GetItem(i).Swap(false);
                }
            }

            // Also resets the service's chosen-talent values, ending any replacing state.
            SetCollectionMode();
        }

        /// <summary>
        /// Returns true if a deck slot shows the talent, false if only the collection does, and
        /// throws ArgumentOutOfRangeException if neither does.
        /// </summary>
        private bool IsTalentInDeck(UserAbility talent)
        {
            bool replaceableInDeck = DeckTalents.Items.Any(c => ContextHasTalent(c, talent));
            if (!replaceableInDeck && !CollectionTalents.Items.Any(c => ContextHasTalent(c, talent)))
            {
                throw new ArgumentOutOfRangeException("talent", "Ability do not belongs to collection nor to deck");
            }

            return replaceableInDeck;
        }
        

        private bool ContextHasTalent(InteractableTalentContext talentContext, Ability talent, bool includeLocked = false)
        {
            return ContextHasTalent(talentContext, talent.Id, includeLocked);
        }

        /// <summary>
        /// A null AbilityId is compared as -1; locked slots never match through this overload.
        /// </summary>
        private bool ContextHasTalent(InteractableTalentContext talentContext, UserAbility talent)
        {
            return ContextHasTalent(talentContext, talent.AbilityId ?? -1);
        }

        /// <summary>
        /// Empty is tested first, so the Talent of an empty slot is never read; locked slots match
        /// only when includeLocked is true.
        /// </summary>
        private bool ContextHasTalent(InteractableTalentContext talentContext, int talentId, bool includeLocked = false)
        {
            return !talentContext.Empty && (includeLocked || !talentContext.Talent.Locked) && talentContext.Talent.Ability.Id == talentId;
        }

        #region Callbacks
        /// <summary>
        /// Deferred by a 1 ms Rx timer, so it runs after the current call stack; the callback
        /// deselects every deck and collection slot and disposes its own subscription.
        /// </summary>
        public void DeselectAll()
        {
            // Replaces the value in _deselectDisposable, so Unsubscribe can cancel only the latest
            // pending deselect.
            _deselectDisposable = Observable.Timer(TimeSpan.FromMilliseconds(1)).Subscribe(_ =>
                                                                                           {
                                                                                               Logger.Log<TalentScreen>("DeselectAll -> Deselect all talents");
                                                                                               for (var i = 0; i < DeckTalents.ItemsCount; i++)
                                                                                               {
                                                                                                   DeckTalents.GetItem(i).Deselect();
                                                                                               }

                                                                                               for (var i = 0; i < CollectionTalents.ItemsCount; i++)
                                                                                               {
                                                                                                   CollectionTalents.GetItem(i).Deselect();
                                                                                               }

                                                                                               _deselectDisposable.Dispose();
                                                                                           });
        }

        /// <summary>
        /// Deck slots are skipped when empty; collection slots are not, so an empty collection
        /// context must still have a Talent with an Ability.
        /// </summary>
        public void DeselectAllExcept(Ability exceptTalent)
        {
            Logger.Log<TalentScreen>("DeselectAll -> Except talent " + exceptTalent.Name);

            for (var i = 0; i < DeckTalents.ItemsCount; i++)
            {
                InteractableTalentContext deckTalent = DeckTalents.GetItem(i);
                if (deckTalent.Empty)
                    continue;
                if (deckTalent.Talent.Ability.Id != exceptTalent.Id)
                {
                    deckTalent.Deselect();
                }
            }

            for (var i = 0; i < CollectionTalents.ItemsCount; i++)
            {
                InteractableTalentContext collectionInteractableTalent = CollectionTalents.GetItem(i);
                // Compared by ability id, so every slot showing the kept ability stays selected.
                if (collectionInteractableTalent.Talent.Ability.Id != exceptTalent.Id)
                {
                    collectionInteractableTalent.Deselect();
                }
            }
        }

        /// <summary>
        /// Shows UpgradeTalentPopup for the talent, first from an unlocked deck slot, then from a
        /// collection slot of either state; with no match nothing opens.
        /// </summary>
        public void OpenTalentInfo(Ability talent)
        {
            Logger.Log<TalentScreen>("OpenTalentInfo -> talent  " + talent.Name);

            InteractableTalentContext equippedTalent = DeckTalents.Items.FirstOrDefault(c => ContextHasTalent(c, talent, false));
            if (equippedTalent != null)
            {
                UpgradeTalentPopup.Show(equippedTalent.Talent);
                return;
            }

            InteractableTalentContext unlockedTalent = CollectionTalents.Items.FirstOrDefault(c => ContextHasTalent(c, talent, true));
            if (unlockedTalent != null)
            {
                UpgradeTalentPopup.Show(unlockedTalent.Talent);
            }
        }

        /// <summary>
        /// Stores the chosen context, hands it to the move manager and sets the mode the bindings
        /// read as replacing.
        /// </summary>
        public void SetReplacingMode(InteractableTalentContext interactableTalent)
        {
            Logger.Log<TalentScreen>("SetReplacingMode -> talent " + GetTalentName(interactableTalent));

            ReplacingTalent = interactableTalent;
            TalentMoveManager.ActivateReplacingMode(interactableTalent);
            CurrentMode = (int)Mode.Replacing;
        }

        /// <summary>
        /// Blocking the collection scroll is shown by reusing Replacing mode; unblocking sets
        /// Collection mode.
        /// </summary>
        public void SetBlockingScrollCollection(bool block)
        {
            CurrentMode = block ? (int)Mode.Replacing : (int)Mode.Collection;
        }

        /// <summary>
        /// Applies to every current collection slot, including slots added later by
        /// AddTalentsInCollection only if called again.
        /// </summary>
        public void SetBlockDragInCollection(bool block)
        {
            for (var i = 0; i < CollectionTalents.Count; i++)
            {
                InteractableTalentContext collectionTalent = CollectionTalents.GetItem(i);
                collectionTalent.SetBlockDrag(block);
            }
        }

        /// <summary>
        /// Clears the service's chosen values, so the chosen-for-replace stream sends null to its
        /// subscribers.
        /// </summary>
        public void SetCollectionMode()
        {
            Logger.Log<TalentScreen>("SetCollectionMode");

            CurrentMode = (int)Mode.Collection;
            _talentService.ChosenForReplaceTalent.Value = null;
            _talentService.ChosenEquippedTalent.Value = false;
        }

        private string GetTalentName(InteractableTalentContext interactableTalent)
        {
            return GetTalentName(interactableTalent.Talent.UserAbility);
        }

        private string GetTalentName(UserAbility userAbility)
        {
            return _talentService.GetTalentName(userAbility);
        }

        /// <summary>
        /// Schedules the deferred deselect before switching windows, so slots are unselected when
        /// the screen is shown again.
        /// </summary>
        public void Back()
        {
            DeselectAll();

            _windowsHandler.OpenPreviousWindow();
        }

        public void ShowNextTalentsInCollection()
        {
        }

        public void ShowPreviousTalentsInCollection()
        {
        }
        #endregion
    }
}
