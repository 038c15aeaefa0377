/*
 * Backs the search screen and forwards its actions to the user or the guild searcher, chosen by
 * IsUserSearch. Initialize needs the injected properties: it points both searchers at the one
 * injected table, routes their OnSearchOver messages into NoResultMessage, subscribes to
 * visibility changes and starts in user mode. Showing the screen wires the input field and
 * restores the last pattern of the current mode. Showing the main menu clears both searchers.
 * Dispose undoes the subscriptions and cancels any pending input timer.
 */
using System;
using EZData;
using QuaneRel.UI.Menu;
using QuaneRel.UI.Menu.Tables;
using Ninject;
using UniRx;
using UnityClient.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuaneRel.Contexts.UserProfile.Search
{
    public class SearchContext : EZData.Context, IInitializable, IDisposable
    {
        private readonly MenuContext    _menuContext;
        /// <summary>
        /// Exposes the table for binding; TableContext reads and writes through it.
        /// </summary>
        public readonly VariableContext<LineListTableContext>  TableContextEzVariableContext = new VariableContext<LineListTableContext>(null);
        private          InputField    _input;
        private          IDisposable   _inputEndDisposable = Disposable.Empty;

        [Inject] public LineListTableContext TableContext
        {
            get { return TableContextEzVariableContext.Value; }
            set { TableContextEzVariableContext.Value = value; }
        }
        [Inject] public UserSearcher                UserSearcher        { get; set; }
        [Inject] public OrdenSearcher               OrdenSearcher       { get; set; }
        [Inject] public IWindowsHandler             WindowsHandler      { get; set; }

        public SearchContext(MenuContext menuContext)
        {
            _menuContext    = menuContext;
        }

        public void Back()
        {
            WindowsHandler.OpenPreviousWindow();
        }
        
        public void Initialize()
        {
            // Both searchers write into the same NoResultMessage, so the last one to finish sets
            // the text.
            UserSearcher.OnSearchOver += mes => NoResultMessage = mes;
            OrdenSearcher.OnSearchOver+= mes => NoResultMessage = mes;

            // Both searchers share one table, so starting either clears the other's rows. This
            // must come before SwitchUser, which reads Table.Items.
            UserSearcher.Table = TableContext;
            OrdenSearcher.Table = TableContext;

            VisibleProperty.OnChange += visibleProperty_OnChange;
            _menuContext.MainVisibleProperty.OnChange += menuContext_MainVisibleProperty_OnChange;
            SwitchUser();
        }
        
        private void visibleProperty_OnChange()
        {
            // Acts only when the screen is shown: the input field is wired once, and the active
            // mode's pattern is put back into the box.
            if (Visible)
            {
                InitInput();
                SearchPattern = IsUserSearch ? UserSearcher.LatestPattern : OrdenSearcher.LatestPattern;
                ShortPatternError = false;
            }
        }
        
        private void menuContext_MainVisibleProperty_OnChange()
        {
            // Returning to the main menu wipes the box and both searchers' patterns and rows.
            if (_menuContext.MainVisible)
            {
                SearchPattern = string.Empty;
                UserSearcher.Clear();
                OrdenSearcher.Clear();
            }
        }

        public  void SwitchClan()
        {
            // Resets the guild searcher's pattern only when the shared table is empty, so an
            // earlier pattern returns to the box only while rows are shown.
            if(OrdenSearcher.Table.Items.Count == 0) OrdenSearcher.Clear();
            SearchPattern = OrdenSearcher.LatestPattern;
            IsUserSearch = false;
            ShortPatternError = false;
            NoResultMessage = string.Empty;
            OrdenSearcher.UpdateLocalOrden();
        }
        
        public  void SwitchUser()
        {
            if(UserSearcher.Table.Items.Count == 0) UserSearcher.Clear();
            SearchPattern = UserSearcher.LatestPattern;
            IsUserSearch = true;
            ShortPatternError = false;
            NoResultMessage = string.Empty;
        }

        public  void Search()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("do_search");
            // A null pattern counts as empty. Fewer than three characters, e.g. "ab", sets
            // ShortPatternError and sends nothing, though the UI event above is still registered.
            var pattern = SearchPattern ?? String.Empty;
            ShortPatternError = pattern.Length < 3;
            if(ShortPatternError) return;
            NoResultMessage = string.Empty;
            
            if(IsUserSearch)    UserSearcher.Search(pattern);
            else                OrdenSearcher.Search(pattern);
        }

        public  void SearchDefault(bool userSearch)
        {
            // Clears the box and messages before starting; the searcher itself ignores the call if
            // one of its searches is still running.
            IsUserSearch = userSearch;
            SearchPattern = string.Empty;
            ShortPatternError = false;
            NoResultMessage = string.Empty;
            
            if(userSearch)  UserSearcher.SearchDefault();
            else            OrdenSearcher.SearchDefault();
        }

        public void SearchRecommendations(bool userSearch)
        {
            IsUserSearch = userSearch;
            SearchPattern = string.Empty;
            ShortPatternError = false;
            NoResultMessage = string.Empty;
            
            if (userSearch) UserSearcher.SearchRecommendations();
            else OrdenSearcher.SearchRecommendations();
        }

        private void InitInput()
        {
            if (_input == null)
            {
                // Runs once: InputTransformProperty must already hold a Transform with an
                // InputField, or this throws.
                _input = InputTransformProperty.GetValue().GetComponent<InputField>();
                _input.onEndEdit.AddListener(OnEndInput);
            }
        }

        private void OnEndInput(string call)
        {
            // Debounces end-of-edit. A new edit restarts the 15-frame wait, and the search runs
            // only if the edit was not cancelled and the field still has focus then, so clicking
            // away does not search.
            _inputEndDisposable.Dispose();
            _inputEndDisposable = Observable.TimerFrame(15).Subscribe(_ =>
            {
                if (!_input.wasCanceled &&
                    EventSystem.current != null &&
                    EventSystem.current.currentSelectedGameObject == _input.gameObject)
                {
                    Search();
                }

                _inputEndDisposable.Dispose();
            });
        }

        public void Dispose()
        {
            VisibleProperty.OnChange -= visibleProperty_OnChange;
            _menuContext.MainVisibleProperty.OnChange -= menuContext_MainVisibleProperty_OnChange;
            _inputEndDisposable.Dispose();
            // Removes every onEndEdit listener on the field, not only OnEndInput.
            if (_input != null) _input.onEndEdit.RemoveAllListeners();
        }
        
        #region ezvariables
        /// <summary>
        /// Each bindable value pairs a readonly Property holder, exposed for binding, with a
        /// wrapper that reads and writes through it.
        /// </summary>
        private readonly Property<bool>        _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty
        {
            get { return this._privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return this.VisibleProperty.GetValue(); }
            set { this.VisibleProperty.SetValue(value, false); }
        }

        private readonly Property<bool>        _privateShortPatternErrorProperty = new Property<bool>();

        public Property<bool> ShortPatternErrorProperty
        {
            get { return this._privateShortPatternErrorProperty; }
        }

        public bool ShortPatternError
        {
            get { return this.ShortPatternErrorProperty.GetValue(); }
            set { this.ShortPatternErrorProperty.SetValue(value, false); }
        }

        private readonly Property<string>        _privateNoResultMessageProperty = new Property<string>();

        public Property<string> NoResultMessageProperty
        {
            get { return this._privateNoResultMessageProperty; }
        }

        public string NoResultMessage
        {
            get { return this.NoResultMessageProperty.GetValue(); }
            set { this.NoResultMessageProperty.SetValue(value, false); }
        }

        private readonly Property<bool>        _privateIsUserSearchProperty = new Property<bool>();

        public Property<bool> IsUserSearchProperty
        {
            get { return this._privateIsUserSearchProperty; }
        }

        public bool IsUserSearch
        {
            get { return this.IsUserSearchProperty.GetValue(); }
            set { this.IsUserSearchProperty.SetValue(value, false); }
        }

        private readonly Property<string>      _privateSearchPatternProperty = new Property<string>();

        public Property<string> SearchPatternProperty
        {
            get { return this._privateSearchPatternProperty; }
        }

        public string SearchPattern
        {
            get { return this.SearchPatternProperty.GetValue(); }
            set { this.SearchPatternProperty.SetValue(value, false); }
        }

        /// <summary>
        /// InitInput reads the input field's Transform from here.
        /// </summary>
        private readonly Property<UnityEngine.Transform>        _privateInputTransformProperty = new Property<UnityEngine.Transform>();

        public Property<UnityEngine.Transform> InputTransformProperty
        {
            get { return this._privateInputTransformProperty; }
        }
        #endregion
    }
}
