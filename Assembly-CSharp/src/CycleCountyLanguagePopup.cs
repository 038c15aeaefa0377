/*
 * Shows a queued popup that lists countries sorted by name, lets the user pick one and reports the
 * chosen code back. Call stores the callbacks, the title and the starting code, then queues the
 * popup. When Visible turns true, the scroll view is cleared and, four update frames later, the
 * list is built (first open only), the starting code is preselected and the view is refilled at
 * its row. Rows are bound to scroll view items on demand by OnItemAddedOrActivated, which indexes
 * _content by item index, so _content order must match the table's row order. While _opening is
 * true, Call, UseClick and CancelClick do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel.UI.Menu.Tables;
using Ninject;
using UnityClient;
using UnityClient.Flush;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Utils;
using Observable = UniRx.Observable;

// CycleCountyLanguagePopup
public class CycleCountyLanguagePopup : Context, IQueablePopup, IDisposable , IVisible
{
    /// <summary>
    /// Sorts by name only; since List.Sort is unstable, countries with equal names keep no
    /// guaranteed relative order.
    /// </summary>
    private class CountryComparer: IComparer<Language.CountryInfo>
    {
        public int Compare(Language.CountryInfo x, Language.CountryInfo y)
        {
            return x.name.CompareTo(y.name);
        }
    }

    /// <summary>
    /// One row of the list: Flag holds the lowercased country code and doubles as the selection
    /// key, CountryName is the shown name, and Selected is the highlight state bound to the row.
    /// </summary>
    public class CountryLanguageCell : LineListItemContext
    {
        private CycleCountyLanguagePopup _manager;
        /// <summary>
        /// The code is lowercased here, and SelectCountry and GetIndexOfSelected lowercase their
        /// argument, so lookups ignore case; e.g. "US" is stored and matched as "us".
        /// </summary>
        public CountryLanguageCell( string code, string name, CycleCountyLanguagePopup manager)
        {
            _manager = manager;
            Flag = code.ToLower();
            CountryName = name;
        }
        /// <summary>
        /// Marks this row selected and hands it to the popup, which unmarks the previously selected
        /// row.
        /// </summary>
        public void Select()
        {            
            Selected = true;
            _manager.OnCellSelected(this);
        }
        /// <summary>
        /// Copies the shown values from another cell; OnItemAddedOrActivated passes the cell
        /// itself, which re-sets the same values so the bound item refreshes.
        /// </summary>
        public void UpdateData(CountryLanguageCell cell)
        {
            Flag = cell.Flag;
            CountryName = cell.CountryName;
        }

        public Property<string> CountryNameProperty { get { return _privateCountryNameProperty; } }
        private readonly Property<string> _privateCountryNameProperty = new Property<string>();
        public string CountryName { get { return CountryNameProperty.GetValue(); } set { CountryNameProperty.SetValue(value); } }

        public Property<string> FlagProperty { get { return _privateFlagProperty; } }
        private readonly Property<string> _privateFlagProperty = new Property<string>();
        public string Flag { get { return FlagProperty.GetValue(); } set { FlagProperty.SetValue(value); } }

        public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }
        private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
        public bool Selected { get { return SelectedProperty.GetValue(); } set { SelectedProperty.SetValue(value); } }
    }

    #region Fields

    /// <summary>
    /// Callbacks from the latest Call; each Call replaces both.
    /// </summary>
    private Action<string> _okResult;
    private Action _cancelResult;

    private readonly INetworkManager _networkManager;

    /// <summary>
    /// _firstOpen makes the rows be built only on the first show. _langOnShow is the code given to
    /// Call, used for preselection and as the fallback result. _opening is set by Call and cleared
    /// when the delayed show step runs.
    /// </summary>
    private bool _firstOpen = true;
    private string _langOnShow;
    private bool _opening = false;

    /// <summary>
    /// Currently highlighted row; null until a code lookup or a click selects one.
    /// </summary>
    CountryLanguageCell _selectedCell = null;
    private IDisposable _selectDisposable = Disposable.Empty;

    /// <summary>
    /// Rows in sorted order, as filled into the table; a position here is the index the scroll view
    /// passes to OnItemAddedOrActivated.
    /// </summary>
    List<LineListItemContext> _content = new List<LineListItemContext>();

    #endregion

    #region Properties

    /// <summary>
    /// Table that Init fills with the rows; injected and exposed for binding through
    /// TableContextEzVariableContext.
    /// </summary>
    [Inject]
    public LineListTableContext TableContext
    {
        get { return this.TableContextEzVariableContext.Value; }
        set { this.TableContextEzVariableContext.Value = value; }
    }
    public readonly VariableContext<LineListTableContext> TableContextEzVariableContext = new VariableContext<LineListTableContext>();

    #endregion
    #region Constructors
    /// <summary>
    /// Registers with the shadow popup and hooks VisibilityChange, so every show or hide resets the
    /// scroll view state.
    /// </summary>
    public CycleCountyLanguagePopup(INetworkManager networkManager, ShadowPopup shadowPopup, FlushHandler flushHandler)
    {
        _networkManager = networkManager;

        // Popup
        shadowPopup.Register(this);


        VisibleProperty.OnChange += new NotifyPropertyChanged(this.VisibilityChange);
    }
    #endregion 

    #region Methods


    /// <summary>
    /// Runs on every change of Visible, whether showing or hiding. The cells are cleared both ways,
    /// but only a show refills them.
    /// </summary>
    private void VisibilityChange()
    {
        // Removing the handler before adding it keeps exactly one subscription, however often
        // visibility changes.
        Unsubscribe();
        Subscribe();
        
        _scrlollRect.ClearCellsOnly();
        
        if (Visible)
        {

            SimpleLogger.Logger.Log<CycleCountyLanguagePopup>("Become visible");
            // Building, selecting and refilling wait four Update frames after the popup becomes
            // visible.
            Observable.TimerFrame(4, FrameCountType.Update).Subscribe(_ =>
            {
                if (_firstOpen)
                {
                    Init();
                }

                // Selection happens before the index lookup. The view is refilled from the
                // selected row's index, or from 0 when the code matches no row.
                SelectCountry(_langOnShow);
                var index = GetIndexOfSelected(_langOnShow);

                _scrlollRect.RefillCells(index);

                _opening = false;
                _firstOpen = false;
            });
        }
    }

    /// <summary>
    /// Opens the popup for a choice, or does nothing while a previous open is still pending.
    /// curLang is the code to preselect; UseClick returns it unchanged if no row ever gets
    /// selected.
    /// </summary>
    public void Call(Action<string> okResult, Action cancelResult, string title, string curLang = "")
    {
        SimpleLogger.Logger.Log<CycleCountyLanguagePopup>("Call");
        if(_opening)
        {
            return;
        }

        _opening = true;
        _cancelResult = cancelResult;
        _okResult = okResult;
        this.Title = title;
        _langOnShow = curLang;
       
        this.ShowPopup();
        
    }

    /// <summary>
    /// Builds _content from Language.GetCountries sorted by name, fills the table with it and sets
    /// the scroll view's item count to the same number. Clearing first stops a repeat call from
    /// doubling the rows.
    /// </summary>
    private void Init()
    {
        SimpleLogger.Logger.Log<CycleCountyLanguagePopup>("Init");

        _content.Clear();

        var countries = Language.GetCountries().ToList();
        SimpleLogger.Logger.Log<CycleCountyLanguagePopup>("Sort countries (" + countries.Count().ToString() + ")");
        countries.Sort( new CountryComparer());


        foreach (var country in countries)
        {
            _content.Add(new CountryLanguageCell(country.code, country.name, this));
        }
        TableContext.FillTable(_content.ToArray());
        
        _scrlollRect.totalCount = _content.Count;
    }

    /// <summary>
    /// Ignored while opening. The popup is closed before the ok callback receives the result.
    /// </summary>
    public void UseClick()
    {
        if(_opening)
        {
            return;
        }
        this.ClosePopup();
        if (null != _okResult)
        {
            // _selectedCell is null if no code ever matched; the code given to Call is returned then.
            _okResult(null == _selectedCell ? _langOnShow : _selectedCell.Flag);
        }
    }

    /// <summary>
    /// Ignored while opening; closes the popup, then runs the cancel callback if one was given.
    /// </summary>
    public void CancelClick()
    {
        if (_opening)
        {
            return;
        }
        this.ClosePopup();
        if (null != _cancelResult)
        {
            _cancelResult();
        }
    }

    /// <summary>
    /// Selects the first row whose Flag equals the lowercased code and reports whether one matched;
    /// e.g. "DE" selects the row stored as "de".
    /// </summary>
    private bool SelectCountry(string code)
    {
        SimpleLogger.Logger.Log<CycleCountyLanguagePopup>("SelectCountry by script: " + (null == code ? "NULL" : code));

        string lowerCode = code.ToLower();
        var toSelect = _content.FirstOrDefault(x => (x as CountryLanguageCell).Flag == lowerCode);

        if(null != toSelect)
        {
          (toSelect as CountryLanguageCell).Select();
        }

        return null != toSelect;
    }


    /// <summary>
    /// Same lookup as SelectCountry, but returns the row's position in _content, or 0 when nothing
    /// matches, so the view starts at the first row.
    /// </summary>
    private int GetIndexOfSelected(string code)
    {
        var idx = 0;
        string lowerCode = code.ToLower();
        var toSelect = _content.FirstOrDefault(x => (x as CountryLanguageCell).Flag == lowerCode);

        if (null != toSelect)
        {
            idx = _content.IndexOf(toSelect);
        }

        return idx;
    }

    /// <summary>
    /// Unmarks the previous row unless it is the same object, then records the new one, so this
    /// path keeps at most one row marked.
    /// </summary>
    public void OnCellSelected(CountryLanguageCell newCell)
    {
        SimpleLogger.Logger.Log<CycleCountyLanguagePopup>("OnCellSelected: " + (null == newCell ? "NULL" : newCell.Flag));
        if (_selectedCell != null &&
           ReferenceEquals(_selectedCell, newCell)==false)
        {
            _selectedCell.Selected = false;
        }
        _selectedCell = newCell;
        var idx = _content.IndexOf(newCell);
    
    }

    #endregion

    #region Queable
    [Inject]
    public PopupQueue PopupQueue { get; set; }

    /// <summary>
    /// Enables the scroll view, then uses AddFirst when the current popup is a
    /// UserNamePurchaserPopup and AddToQueue otherwise.
    /// </summary>
    public void ShowPopup()
    {
        _scrlollRect.enabled = true;
        if (PopupQueue.CurrentPopup as UserNamePurchaserPopup != null)
        {
            PopupQueue.AddFirst(this);
        }
        else
        {
            PopupQueue.AddToQueue(this);
        }
    }

    /// <summary>
    /// Registers a dismiss UI event, takes this popup out of the queue and disables the scroll
    /// view.
    /// </summary>
    public void ClosePopup()
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Edit_profile_individual_choose_emblem, "dismiss");
        PopupQueue.RemoveFromQueue(this);
        _scrlollRect.enabled = false;
    }
    #endregion

    /// <summary>
    /// Disposes the selection subscription and drops the rows; the table and scroll view keep what
    /// they were given.
    /// </summary>
    public void Dispose()
    {
        _selectDisposable.Dispose();
        _content.Clear();
    }

    public Property<string> TitleProperty { get { return this._privateTitleProperty; } }
    private readonly Property<string> _privateTitleProperty = new Property<string>();
    public string Title { get { return TitleProperty.GetValue(); } set { TitleProperty.SetValue(value); } }

    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value); } }

    #region ScrollRectAdvanced

    public Property<Transform> ScrollRectTransformProperty { get { return this._privateScrollRectTransformProperty; } }
    private readonly Property<Transform> _privateScrollRectTransformProperty = new Property<Transform>();

    /// <summary>
    /// Cache for the ScrollRectAdvanced; the getter fetches it from the bound transform the first
    /// time that transform is set, and returns null before then.
    /// </summary>
    private ScrollRectAdvanced _scrollRectInner;
    private ScrollRectAdvanced _scrlollRect
    {
        get
        {
            if (null == _scrollRectInner &&
                null != this.ScrollRectTransformProperty.GetValue())
            {
                _scrollRectInner = this.ScrollRectTransformProperty.GetValue().GetComponent<ScrollRectAdvanced>();
            }

            return _scrollRectInner;
        }
    }

    
    private void Subscribe()
    {
        _scrlollRect.OnItemAddedOrActivated += OnItemAddedOrActivated;
    }

    private void Unsubscribe()
    {
        _scrlollRect.OnItemAddedOrActivated -= OnItemAddedOrActivated;
    }

    /// <summary>
    /// Called when the scroll view creates or reuses an item for row idx. It attaches or reuses a
    /// data context on the item, points it at that row's cell and updates every child binding, so a
    /// reused item shows the new row.
    /// </summary>
    private void OnItemAddedOrActivated(RectTransform itemTransform, int idx)
    {
        var data_holder = itemTransform.gameObject.GetOrAddComponent<NguiDataContext>();
        var cell = _content[idx] as CountryLanguageCell;
        cell.BindedGameObject = itemTransform.gameObject;
        data_holder.SetContext(cell);
        cell.UpdateData(cell);
    

        var bindings = itemTransform.GetComponentsInChildren<NguiBinding>();
        foreach (var binding in bindings)
        {
            binding.UpdateBinding();
        }
    }
    #endregion
}
