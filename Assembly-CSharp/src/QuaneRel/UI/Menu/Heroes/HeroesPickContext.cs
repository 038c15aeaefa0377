/*
 * Drives the hero selection screen. Init creates the idle heroes, shows the hero the user already
 * has selected and calls Configure, which builds one HeroItem per hero, splits them into melee and
 * ranged collections, and highlights the current hero. Tapping an item only moves the Picked
 * highlight. ChoosePickedHero returns to the previous window, sends the selection to the master
 * service and, on success, records the new hero, reloads its idle view and raises OnHeroChosen.
 * _choosing and a ten-second halt timer track the pending request, and making the screen visible
 * again resets both and restores the highlight to the last confirmed hero. Talent badge updates
 * toggle per-item badges.
 */
using EZData;
using Newtonsoft.Json;
using System;
using System.Linq;
using UniRx;
using UnityClient;
using UnityClient.Heroes;
using UnityClient.Messaging;
using UnityClient.UI;
using UnityEngine;

namespace QuaneRel.UI.Menu.Heroes
{
    public class HeroesPickContext : EZData.Context, IDisposable, IVisibleProperty
    {
        private readonly INetworkManager _networkManager;
        private readonly Ninject.IKernel _kernel;
        private readonly HeroesCreator _heroesCreator;
        private readonly IdleHeroViewLoader _idleHeroViewLoader;
        private readonly IWindowsHandler _windowsHandler;
        /// <summary>
        /// The constructor takes a BadgeCounterReminder, but only its talent-update event is used.
        /// </summary>
        private readonly ITalentReminderEvent _badgeReminder;

        /// <summary>
        /// Backing collections for MeleeItems and RangeItems, cleared and refilled by each
        /// Configure.
        /// </summary>
        private readonly Collection<HeroItem> _privateMeleeItemsInfos = new Collection<HeroItem>();
        private readonly Collection<HeroItem> _privateRangeItemsInfos = new Collection<HeroItem>();

        /// <summary>
        /// True while a SelectCharacter request is pending. It blocks new choices and lets a
        /// response that arrives after a reset be ignored.
        /// </summary>
        private bool _choosing;

        private IDisposable _haltDisposable = Disposable.Empty;

        [Ninject.Inject]
        public LoadingBarContext LoadingBar { get; set; }

        [Ninject.Inject]
        public DialogPopup DialogPopup { get; set; }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<bool> _privateTwoLinesProperty = new Property<bool>();

        /// <summary>
        /// Bound holder of the highlighted item; PickedItem reads and writes through it.
        /// </summary>
        public readonly VariableContext<HeroItem> PickedItemEzVariableContext = new VariableContext<HeroItem>();
        /// <summary>
        /// The hero last confirmed by the server, or the one selected at Configure. It is restored
        /// as the highlight whenever the screen becomes visible.
        /// </summary>
        private HeroItem _chosenItem;

        public HeroesPickContext(INetworkManager networkManager, Ninject.IKernel kernel, HeroesCreator heroesCreator,
            IdleHeroViewLoader idleHeroViewLoader, IWindowsHandler windowsHandler, BadgeCounterReminder badgeReminder)
        { 
            _networkManager = networkManager;
            _kernel = kernel;
            _heroesCreator = heroesCreator;
            _idleHeroViewLoader = idleHeroViewLoader;
            _windowsHandler = windowsHandler;
            _badgeReminder = badgeReminder;
            // These subscriptions are removed only in Dispose.
            VisibleProperty.OnChange += VisibleProperty_OnChange;

            SubscribeOnReminders();
        }

        /// <summary>
        /// Raised with the new class ID after the server accepts the selection.
        /// </summary>
        public event Action<int> OnHeroChosen;
        public Collection<HeroItem> MeleeItems
        {
            get { return _privateMeleeItemsInfos; }
        }

        public Collection<HeroItem> RangeItems
        {
            get { return _privateRangeItemsInfos; }
        }

        public int HeroIdSelected
        {
            get; private set;
        }

        public void Init()
        {
            SimpleLogger.Logger.Log<HeroesPickContext>("Initialize");

            _heroesCreator.CreateIdleHeroes();

            // The user's currently selected character decides which hero is shown and highlighted
            // first.
            HeroIdSelected = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId;

            _idleHeroViewLoader.SetHeroViewForIdleHero(
                _heroesCreator.Heroes[HeroIdSelected],
                _kernel);

            Configure();
        }

        public void Configure()
        {
            SimpleLogger.Logger.Log<HeroesPickContext>("Configure");

            MeleeItems.Clear();
            RangeItems.Clear();

            foreach (var hero in _heroesCreator.Heroes)
            {
                var md = new HeroItem();

                md.ClassID = hero.Key;
                md.Name = Language.Get("HERO_ID_" + hero.Value.Character.PublicInfo.ClassId + "_FULLNAME").ToUpper();
                md.Description = Language.Get("HERO_ID_" + hero.Value.Character.PublicInfo.ClassId + "_DESCR");
                md.Icon = "hero_id_" + hero.Value.Character.PublicInfo.ClassId;

                md.OnPick += OnPick;

                if (hero.Value.Character.PublicInfo.Class.Melee)
                    MeleeItems.Add(md);
                else
                    RangeItems.Add(md);

                // The already-selected hero becomes both the confirmed item and the highlighted
                // item.
                if (md.ClassID == HeroIdSelected)
                {
                    _chosenItem = md;
                    OnPick(md);
                }
            }

            // For example, six melee and three ranged heroes give true, while five or fewer in
            // each column give false.
            TwoLines = MeleeItems.Count > 5 || RangeItems.Count > 5;
            Initialized = true;

            SimpleLogger.Logger.Log<HeroesPickContext>("Done configure, chosen hero id  " + HeroIdSelected);
        }

        void VisibleProperty_OnChange()
        {
            // Reopening the screen discards any pending choice. The highlight returns to the
            // confirmed hero, _choosing is cleared so a late response is ignored, and the halt
            // timer is cancelled.
            if (Visible)
            {
                OnPick(_chosenItem);
                _choosing = false;
                _haltDisposable.Dispose();
            }
        }

        private void OnPick(HeroItem item)
        {
            // Keeps at most one item flagged Picked.
            if (PickedItem != null)
                PickedItem.Picked = false;

            item.Picked = true;

            PickedItem = item;
        }

        public void ChoosePickedHero()
        {
            SimpleLogger.Logger.Log<HeroesPickContext>("Invoke choose picked hero, id " + PickedItem.ClassID);

            // PickedItem's ClassID is the key into the created heroes.
            ChooseHero(_heroesCreator.Heroes[PickedItem.ClassID]);
        }

        private void ChooseHero(IdleHero hero)
        {
            // A second choose while a request is pending is only logged.
            if (_choosing)
            {
                SimpleLogger.Logger.Log<HeroesPickContext>("Cancel choosing - already in progress");
                return;
            }

            _choosing = true;
            LoadingBar.SetLoading(true);

            // The screen closes before the request is sent, so the outcome is reported through the
            // loading bar, the failure dialog and OnHeroChosen.
            Back();

            // The reload result is only logged, and choosing proceeds either way.
            var success = hero.ReloadCharacter();
            SimpleLogger.Logger.Log<HeroesPickContext>("Update hero info before choose: " + success);

            // When it fires, the halt timer hides the loading bar and shows the failure dialog but
            // leaves _choosing set. A later response is therefore still processed unless the
            // screen became visible in between.
            ScheduleHalt();

            SimpleLogger.Logger.Log<HeroesPickContext>("Do choose hero, id " + hero.ClassId);

            MessageBus.Global.Post(this, new ChooseButtonTapMessage());

            _networkManager.Client.MasterService.SelectCharacter(hero.Character).OnReceived += res =>
            {
                // Ignores a response to a request that VisibleProperty_OnChange already abandoned.
                if (!_choosing)
                    return;

                _haltDisposable.Dispose();

                SimpleLogger.Logger.Log<HeroesPickContext>("Choosing response: " + (res.HasResult && res.Result));

                _choosing = false;

                if (res.Result)
                {
                    _chosenItem = PickedItem;
                    HeroIdSelected = hero.ClassId;

                    // Removing the handler before adding it keeps a single subscription across
                    // repeated choices. The loading bar is hidden only when the new hero's view
                    // finishes loading.
                    _idleHeroViewLoader.OnHeroLoaded -= OnHeroViewLoaded;
                    _idleHeroViewLoader.OnHeroLoaded += OnHeroViewLoaded;

                    _idleHeroViewLoader.SetHeroViewForIdleHero(
                        _heroesCreator.Heroes[HeroIdSelected],
                        _kernel);

                    MessageBus.Global.Post(this, new UserHeroSelectMessage());

                    if (OnHeroChosen != null)
                        OnHeroChosen(HeroIdSelected);
                }
                else
                {
                    SimpleLogger.Logger.Log<HeroesPickContext>(SimpleLogger.Logger.Level.Error, string.Format("Cannot choose hero {0}, id {1} - (E4001)", hero.Name, hero.ClassId));
                    // On failure the bar is hidden at once, because no view load will follow.
                    LoadingBar.SetLoading(false);
                    ShowFailDialog();
                }
            };
        }

        private void OnHeroViewLoaded()
        {
            LoadingBar.SetLoading(false);
        }

        public void Back()
        {
            SimpleLogger.Logger.Log<HeroesPickContext>("Return to menu: " + !_choosing);

            _windowsHandler.OpenPreviousWindow();
        }

        private void ShowFailDialog()
        {
            DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
            DialogPopup.Show(Language.Get("ERROR"), "Picked hero failed to choose... Please, check your network connection and try again later",
                true, Language.Get("DIALOG_OK"), null);
        }

        private void ScheduleHalt()
        {
            _haltDisposable.Dispose();

            // Ten seconds without a handled response counts as a failed choice.
            _haltDisposable = Observable.Timer(TimeSpan.FromSeconds(10)).Subscribe(_ =>
            {
                SimpleLogger.Logger.Log<HeroesPickContext>("Halt choosing hero, id ");

                LoadingBar.SetLoading(false);
                ShowFailDialog();
            });
        }

        public void Dispose()
        {
            // Undoes the subscriptions made in the constructor, in ChooseHero and on the current
            // items in Configure.
            VisibleProperty.OnChange -= VisibleProperty_OnChange;
            _idleHeroViewLoader.OnHeroLoaded -= OnHeroViewLoaded;
            _haltDisposable.Dispose();

            for (int i = 0, count = MeleeItems.Count; i < count; i++)
                MeleeItems.GetItem(i).OnPick -= OnPick;

            for (int i = 0, count = RangeItems.Count; i < count; i++)
                RangeItems.GetItem(i).OnPick -= OnPick;

            UnsubscribeFromReminders();
        }

        // IVisibleProperty
        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get
            {
                return VisibleProperty.GetValue();
            }
            set
            {
                VisibleProperty.SetValue(value);
            }
        }

        public Property<bool> TwoLinesProperty
        {
            get { return _privateTwoLinesProperty; }
        }

        /// <summary>
        /// Bound flag that Configure sets when either column holds more than five heroes.
        /// </summary>
        public bool TwoLines
        {
            get
            {
                return TwoLinesProperty.GetValue();
            }
            set
            {
                TwoLinesProperty.SetValue(value);
            }
        }

        public HeroItem PickedItem
        {
            get
            {
                return PickedItemEzVariableContext.Value;
            }
            set
            {
                PickedItemEzVariableContext.Value = value;
            }
        }

        private readonly Property<bool> _privateInitializedProperty = new Property<bool>();

        public Property<bool> InitializedProperty
        {
            get { return _privateInitializedProperty; }
        }

        /// <summary>
        /// Set true at the end of Configure and never reset in this class.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return InitializedProperty.GetValue();
            }
            set
            {
                InitializedProperty.SetValue(value);
            }
        }

        private void SubscribeOnReminders()
        {
            _badgeReminder.OnHeroUnlockTalentUpdated += OnHeroUnlockedDataUpdated;
        }

        private void UnsubscribeFromReminders()
        {
            _badgeReminder.OnHeroUnlockTalentUpdated -= OnHeroUnlockedDataUpdated;
        }

        /// <summary>
        /// Shows a badge on each item whose class ID is in the list, except the current hero, whose
        /// badge is always cleared. For example, a list of {2, 5} with current hero 5 shows a badge
        /// on hero 2 only.
        /// </summary>
        private void OnHeroUnlockedDataUpdated(System.Collections.Generic.List<int> heroUnlockedTalentList, int currentHeroId)
        {
            bool isNeedToShowReminder = false;

            for (int i = 0; i < MeleeItems.Count; i++)
            {
                // Reset for each item, so an item not in the list has its badge hidden.
                isNeedToShowReminder = false;
                HeroItem heroItem = MeleeItems.GetItem(i);

                if (heroItem.ClassID != currentHeroId)
                {
                    isNeedToShowReminder = heroUnlockedTalentList.Any(heroId => heroItem.ClassID == heroId);
                }

                heroItem.SetHeroBadgeVisability(isNeedToShowReminder);
            }

            for (int i = 0; i < RangeItems.Count; i++)
            {
                isNeedToShowReminder = false;
                HeroItem heroItem = RangeItems.GetItem(i);

                if (heroItem.ClassID != currentHeroId)
                {
                    isNeedToShowReminder = heroUnlockedTalentList.Any(heroId => heroItem.ClassID == heroId);
                }

                heroItem.SetHeroBadgeVisability(isNeedToShowReminder);
            }
        }
    }
}
