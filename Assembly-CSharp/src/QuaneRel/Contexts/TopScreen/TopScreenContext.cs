/*
 * Drives a two-tab leaderboard screen with a global user top and a top filtered to the local
 * country, each backed by its own UserTopHandler and its own scrolling list. Initialize connects
 * each handler to its table, hooks the property change events and subscribes to data delivery, and
 * later visibility changes load whichever tab IsUserTop selects. When a handler reports filled
 * data, the list is stored and the matching scroll rect is refilled, and each cell the scroll rect
 * activates is bound to the list item at its index. Active drives Visible, and the menu's main
 * visibility clears both handlers and the search text. Dispose expects Menu to have been set,
 * because it detaches from the menu's property.
 */
using UnityEngine;
using System;
using EZData;
using Ninject;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine.UI;
using UnityClient;
using UnityClient.UI;
using Utils;
using QuaneRel.Client;
using QuaneRel.Shared;
using QuaneRel.UI.Menu.Tables;

namespace QuaneRel.Contexts.TopScreen
{
    /// <summary>
    /// Bindable screen context whose public Property members are read by UI bindings, with
    /// lifecycle calls coming through IInitializable and IDisposable.
    /// </summary>
    public class TopScreenContext : EZData.Context, IInitializable, IDisposable
    {
        /// <summary>
        /// Assigned only through the Menu setter; Dispose and the main-visibility handler
        /// dereference it.
        /// </summary>
        private MenuContext _menuContext;
        readonly INetworkManager _networkManager;

        /// <summary>
        /// Becomes true on the first show, once SubscribeScrollRect has attached both scroll rects;
        /// later shows skip that step.
        /// </summary>
        private bool _isScrollrectInitialized = false;
        /// <summary>
        /// Latest list delivered by UserTop; the global scroll rect's cell indexes point into it.
        /// </summary>
        private List<UserCellContext> _globalContent;
        /// <summary>
        /// Latest list delivered by CountryTop, indexed by the local scroll rect's cells.
        /// </summary>
        private List<UserCellContext> _localContent;

        /// <summary>
        /// Holds the injected table in a variable context, so replacing the table through the
        /// property below goes through a bindable value.
        /// </summary>
        public readonly VariableContext<LineListTableContext> UserTableEzVariableContext = new VariableContext<LineListTableContext>(null);
        public readonly VariableContext<LineListTableContext> CountryTableEzVariableContext = new VariableContext<LineListTableContext>(null);

        public TopScreenContext(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// Injected table; the getter and setter only read and write UserTableEzVariableContext.
        /// </summary>
        [Inject]
        public LineListTableContext UserTable
        {
            get { return UserTableEzVariableContext.Value; }
            set { UserTableEzVariableContext.Value = value; }
        }

        [Inject]
        public LineListTableContext CountryTable
        {
            get { return CountryTableEzVariableContext.Value; }
            set { CountryTableEzVariableContext.Value = value; }
        }

        /// <summary>
        /// UserTop and CountryTop share a type; Initialize tells them apart by LocalCountryFilter
        /// and by the table each one gets.
        /// </summary>
        [Inject]
        public UserTopHandler UserTop { get; set; }

        [Inject]
        public UserTopHandler CountryTop { get; set; }

        [Inject]
        public IWindowsHandler WindowsHandler { get; set; }

        /// <summary>
        /// Write-only; each assignment subscribes to that menu's MainVisibleProperty.
        /// </summary>
        public MenuContext Menu
        {
            set
            {
                _menuContext = value;
                _menuContext.MainVisibleProperty.OnChange += windowsHandlerContext_MainVisibleProperty_OnChange; // subscribing on window open/close
            }
        }

        /// <summary>
        /// Order matters: filters and tables are given to the handlers before data events are
        /// subscribed, and IsUserTop is set last so the first show opens the user tab.
        /// </summary>
        public void Initialize()
        {
            // Both handlers write their loading result to the same NoResultMessage, so the message
            // shown is whichever handler finished last.
            UserTop.OnLoadingOver += (string res) =>
            {
                NoResultMessage = res;
            };
            CountryTop.OnLoadingOver += (string res) =>
            {
                NoResultMessage = res;
            };

            UserTop.LocalCountryFilter = false;
            CountryTop.LocalCountryFilter = true;

            UserTop.TableContext = UserTable;
            CountryTop.TableContext = CountryTable;

            ActiveProperty.OnChange += activeProperty_OnChange;
            VisibleProperty.OnChange += visibleProperty_OnChange;

            // Must run after the handlers exist, since it attaches to their events.
            SubscribeDataRetrived();
            IsUserTop = true;
        }

        [Inject]
        public UserNamePurchaserPopup UserNamePurchaserPopup { get; set; }

        public void Back()
        {
            // Opens the previous window with a zero delay argument.
            WindowsHandler.OpenPreviousWindow(0f);
        }

        /// <summary>
        /// Mirrors ActiveProperty into Visible; the resulting Visible change is what loads or hides
        /// the lists.
        /// </summary>
        private void activeProperty_OnChange()
        {
            if (ActiveProperty.GetValue())
            {
                Visible = true;
            }
            else
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Holds the pending hide timer started by AnimateOut; starts as an empty disposable so the
        /// first Dispose call has nothing to cancel.
        /// </summary>
        private IDisposable _animDisposable = Disposable.Empty;

        private void AnimateIn()
        {
            // Cancels any pending hide timer so an earlier AnimateOut cannot hide the screen after
            // it has been shown again.
            _animDisposable.Dispose();
            VisibleProperty.SetValue(true);
            Animator.SetBool("out", false);
            Animator.SetBool("in", true);
        }

        private void AnimateOut()
        {
            _animDisposable.Dispose();
            Animator.SetBool("in", false);
            Animator.SetBool("out", true);
            // After 200 ms the out flag is cleared and the screen becomes invisible, giving the
            // out animation time to play before the hide.
            _animDisposable = Observable.Timer(TimeSpan.FromMilliseconds(200)).Subscribe(_ =>
            {
                Animator.SetBool("out", false);
                VisibleProperty.SetValue(false);
            });
        }

        /// <summary>
        /// On show: attach the scroll rects once, report the screen to analytics, reload the
        /// current tab and set MyFlag; on hide: disable both scroll rects.
        /// </summary>
        private void visibleProperty_OnChange()
        {
            if (Visible)
            {
                // Runs on the first show only, when the scroll rect transforms are expected to be
                // bound already.
                if(!_isScrollrectInitialized)
                {
                    SubscribeScrollRect();
                }

                FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Top_screen);
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("top_screen");
                if (IsUserTop)
                {
                    LoadUserTab();
                }
                else
                {
                    LoadCountryTab();
                }

                // The user's country code is lowercased for the flag, so "US" becomes "us".
                MyFlag = _networkManager.Client.User.DbEntity.Country.ToLower();
            }
            else
            {
                SetGlobalScrollRectActivity(false);
                SetLocalScrollRectActivity(false);
            }
        }

        /// <summary>
        /// Fires on any change of the menu's main visibility, but resets only when the main view
        /// becomes visible, so the next visit starts with empty tables and no pattern.
        /// </summary>
        private void windowsHandlerContext_MainVisibleProperty_OnChange()
        {
            if (_menuContext.MainVisible)
            {
                UserTop.Clear();
                CountryTop.Clear();
                InputPattern = string.Empty;
            }
        }
                
        /// <summary>
        /// The analytics event is recorded even when the tap is ignored; the tab loads only when
        /// switching from the user tab.
        /// </summary>
        public void OnCountryTab()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("tab_country_top");
            if (!IsUserTop)
            {
                return;
            }
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
            LoadCountryTab();
        }

        /// <summary>
        /// Switches to the country tab, restores that handler's last search pattern, clears the
        /// error and message, and shows only the local list.
        /// </summary>
        private void LoadCountryTab()
        {
            if (CountryTop.TableContext.IsEmpty)
            {
                CountryTop.Clear();
            }
            InputPattern = CountryTop.LatestPattern;
            IsUserTop = false;
            ShortPatternError = false;
            NoResultMessage = string.Empty;

            SetGlobalScrollRectActivity(false);
            SetLocalScrollRectActivity(true);

            // With no pattern, the top is fetched again only if the table is empty or the handler
            // reports it was not recently loaded; with a stored pattern the existing search
            // results are kept.
            if (string.IsNullOrEmpty(InputPattern))
            {
                if (CountryTop.TableContext.IsEmpty || !CountryTop.IsRecentlyLoaded)
                {
                    CountryTop.RetrieveTop();
                }
            }
        }

        /// <summary>
        /// Mirror of OnCountryTab: it returns early when the user tab is already active.
        /// </summary>
        public void OnUserTab()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("tab_user_top");
            if (IsUserTop)
            {
                return;
            }
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
            LoadUserTab();
        }

        /// <summary>
        /// Same steps as LoadCountryTab for the global list, except the scroll rects are toggled
        /// before the pattern and flags are restored.
        /// </summary>
        private void LoadUserTab()
        {
            if (UserTop.TableContext.IsEmpty)
            {
                UserTop.Clear();
            }

            SetGlobalScrollRectActivity(true);
            SetLocalScrollRectActivity(false);

            InputPattern = UserTop.LatestPattern;
            IsUserTop = true;
            ShortPatternError = false;
            NoResultMessage = string.Empty;

            if (string.IsNullOrEmpty(InputPattern))
            {
                if (UserTop.TableContext.IsEmpty || !UserTop.IsRecentlyLoaded)
                {
                    UserTop.RetrieveTop();
                }
            }
        }

        /// <summary>
        /// Searches within the active tab's handler after checking the pattern length.
        /// </summary>
        public void Search()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("do_search");
            var text = InputPattern ?? string.Empty;
            // Patterns shorter than three characters only raise the error: "ab" stops here, "abc"
            // continues to the handler.
            ShortPatternError = text.Length < 3;
            if (ShortPatternError)
            {
                return;
            }

            // Cleared before dispatch so the handler's OnLoadingOver can supply a fresh message.
            NoResultMessage = string.Empty;

            if (IsUserTop)
            {
                UserTop.Search(text);
            }
            else
            {
                CountryTop.Search(text);
            }
        }

        /// <summary>
        /// Detaches the property and menu handlers attached earlier and cancels any pending hide
        /// timer.
        /// </summary>
        public void Dispose()
        {
            ActiveProperty.OnChange -= activeProperty_OnChange;
            VisibleProperty.OnChange -= visibleProperty_OnChange;

            _menuContext.MainVisibleProperty.OnChange -= windowsHandlerContext_MainVisibleProperty_OnChange;
            _animDisposable.Dispose();
        }

        /// <summary>
        /// Stores the delivered list, then sets the scroll rect's count from that same list so
        /// every cell index it later raises fits inside it; RefillCells(0) rebuilds the cells from
        /// the first item.
        /// </summary>
        private void Global_OnDataRetrivedAndFilled(List<UserCellContext> content)
        {
            UnityEngine.Debug.LogFormat("[TopScreemContext] Global_OnDataRetrivedAndFilled - ok, was reciewed: {0} items", content.Count);

            _globalContent = content;

            _globalScrlollRect.totalCount = content.Count;
            _globalScrlollRect.RefillCells(0);
        }

        /// <summary>
        /// Local counterpart: feeds CountryTop's list into the local scroll rect in the same way.
        /// </summary>
        private void Local_OnDataRetrivedAndFilled(List<UserCellContext> content)
        {
            UnityEngine.Debug.LogFormat("[TopScreemContext] Local_OnDataRetrivedAndFilled - ok, was reciewed: {0} items", content.Count);

            _localContent = content;

            _localScrlollRect.totalCount = content.Count;
            _localScrlollRect.RefillCells(0);
        }

        /// <summary>
        /// Removing first keeps repeated calls from attaching a handler twice, and removing a
        /// delegate that is not attached does nothing in C#.
        /// </summary>
        private void SubscribeDataRetrived()
        {
            UnsubscribeDataRetrived();
            UserTop.OnDataRetrivedAndFilled += Global_OnDataRetrivedAndFilled;
            CountryTop.OnDataRetrivedAndFilled += Local_OnDataRetrivedAndFilled;
        }

        private void UnsubscribeDataRetrived()
        {
            UserTop.OnDataRetrivedAndFilled -= Global_OnDataRetrivedAndFilled;
            CountryTop.OnDataRetrivedAndFilled -= Local_OnDataRetrivedAndFilled;
        }

        /// <summary>
        /// Each bindable value below follows one pattern: a private Property plus public accessors
        /// that read and write it.
        /// </summary>
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateActiveProperty = new Property<bool>();

        public Property<bool> ActiveProperty
        {
            get { return _privateActiveProperty; }
        }

        private readonly Property<bool> _privateShortPatternErrorProperty = new Property<bool>();

        public Property<bool> ShortPatternErrorProperty
        {
            get { return _privateShortPatternErrorProperty; }
        }

        public bool ShortPatternError
        {
            get { return ShortPatternErrorProperty.GetValue(); }
            set { ShortPatternErrorProperty.SetValue(value); }
        }

        private readonly Property<string> _privateNoResultMessageProperty = new Property<string>();

        public Property<string> NoResultMessageProperty
        {
            get { return _privateNoResultMessageProperty; }
        }

        public string NoResultMessage
        {
            get { return NoResultMessageProperty.GetValue(); }
            set { NoResultMessageProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateIsUserTopProperty = new Property<bool>();

        public Property<bool> IsUserTopProperty
        {
            get { return _privateIsUserTopProperty; }
        }

        public bool IsUserTop
        {
            get { return IsUserTopProperty.GetValue(); }
            set { IsUserTopProperty.SetValue(value); }
        }

        private readonly Property<string> _privateInputPatternProperty = new Property<string>();

        public Property<string> InputPatternProperty
        {
            get { return _privateInputPatternProperty; }
        }

        public string InputPattern
        {
            get { return InputPatternProperty.GetValue(); }
            // Null is stored as an empty string, so readers of InputPattern get an empty string
            // instead of null.
            set { InputPatternProperty.SetValue(value != null ? value : string.Empty); }
        }

        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value); }
        }

        private readonly Property<string> _privateMyFlagProperty = new Property<string>();

        public Property<string> MyFlagProperty
        {
            get { return _privateMyFlagProperty; }
        }

        public string MyFlag
        {
            get { return MyFlagProperty.GetValue(); }
            set { MyFlagProperty.SetValue(value); }
        }

        private readonly Property<Transform> _privateGlobalScrollRectTransformProperty = new Property<Transform>();
        /// <summary>
        /// Cache for the component found on the bound global transform.
        /// </summary>
        private ScrollRectAdvanced _globalScrollRectInner = null;

        public Property<Transform> GlobalScrollRectTransformProperty
        {
            get { return _privateGlobalScrollRectTransformProperty; }
        }

        /// <summary>
        /// Looks up ScrollRectAdvanced only once the transform property holds a value and returns
        /// null before that; after the first lookup the cached component is returned even if the
        /// transform changes.
        /// </summary>
        private ScrollRectAdvanced _globalScrlollRect
        {
            get
            {
                if (_globalScrollRectInner == null && GlobalScrollRectTransformProperty.GetValue() != null)
                {
                    _globalScrollRectInner = GlobalScrollRectTransformProperty.GetValue().GetComponent<ScrollRectAdvanced>();
                }
                return _globalScrollRectInner;
            }
        }

        /// <summary>
        /// Detaches first to avoid attaching twice; both transforms must be bound, since the
        /// getters return null otherwise.
        /// </summary>
        private void SubscribeScrollRect()
        {
            UnsubscribeScrollRect();
            _globalScrlollRect.OnItemAddedOrActivated += OnGlobalItemAddedOrActivated;
            _localScrlollRect.OnItemAddedOrActivated += OnLocalItemAddedOrActivated;
            _isScrollrectInitialized = true;
        }

        private void UnsubscribeScrollRect()
        {
            _globalScrlollRect.OnItemAddedOrActivated -= OnGlobalItemAddedOrActivated;
            _localScrlollRect.OnItemAddedOrActivated -= OnLocalItemAddedOrActivated;
        }

        /// <summary>
        /// Called when the global scroll rect shows or reuses a cell; idx selects the item in
        /// _globalContent.
        /// </summary>
        private void OnGlobalItemAddedOrActivated(RectTransform itemTransform, int idx)
        {
            UnityEngine.Debug.LogFormat("[TopScreenContext] OnGlobalItemAddedOrActivated, was added item: {0}, index: {1}", itemTransform.name, idx);
            UpdateContextData(_globalContent, itemTransform, idx);
        }
                
        private readonly Property<Transform> _privateLocalScrollRectTransformProperty = new Property<Transform>();
        private ScrollRectAdvanced _localScrollRectInner = null;

        public Property<Transform> LocalScrollRectTransformProperty
        {
            get { return _privateLocalScrollRectTransformProperty; }
        }

        /// <summary>
        /// Lazy lookup like the global one, based on LocalScrollRectTransformProperty.
        /// </summary>
        private ScrollRectAdvanced _localScrlollRect
        {
            get
            {
                if (_localScrollRectInner == null && LocalScrollRectTransformProperty.GetValue() != null)
                {
                    _localScrollRectInner = LocalScrollRectTransformProperty.GetValue().GetComponent<ScrollRectAdvanced>();
                }
                return _localScrollRectInner;
            }
        }

        /// <summary>
        /// Binds a local list cell to the item at idx in _localContent.
        /// </summary>
        private void OnLocalItemAddedOrActivated(RectTransform itemTransform, int idx)
        {
            UnityEngine.Debug.LogFormat("[TopScreenContext] OnGlobalItemAddedOrActivated, was added item: {0}, index: {1}", itemTransform.name, idx);
            UpdateContextData(_localContent, itemTransform, idx);
        }

        private void SetGlobalScrollRectActivity(bool active)
        {
            // Sets only the component's enabled flag; the game object and its cells are left as
            // they are.
            _globalScrlollRect.enabled = active;
        }

        private void SetLocalScrollRectActivity(bool active)
        {
            _localScrlollRect.enabled = active;
        }

        /// <summary>
        /// Points a cell, new or reused, at the item for its index and forces its bindings to
        /// refresh, so a reused cell stops showing the previous item. With 50 items, totalCount is
        /// 50 and idx runs 0 to 49.
        /// </summary>
        private void UpdateContextData(List<UserCellContext> content, RectTransform itemTransform, int idx)
        {
            var context = content[idx];
            // Adds the NguiDataContext holder the first time a cell object is seen and reuses it
            // after that.
            var contextHolder = itemTransform.gameObject.GetOrAddComponent<NguiDataContext>();
            contextHolder.SetContext(context);
            // Passes the context's own data back through SetData so that it is applied again for
            // this cell.
            context.SetData(context.Data);

            // Each NguiBinding under the cell is refreshed directly, since the context behind the
            // cell changed without any property change on it.
            var bindings = itemTransform.GetComponentsInChildren<NguiBinding>();
            foreach (var binding in bindings)
            {
                binding.UpdateBinding();
            }
        }
    }
}
