/*
 * Binds the menu's window state to the UI: a boolean visibility property per panel, the main
 * panel's position, the back button and the orbit camera. Panel visibility properties are
 * collected under panel names, by the constructor for main and footer and by each injected child
 * context's setter for the others; the child contexts are also held in variable contexts so the UI
 * can bind into them. Navigation actions play a sound, report an analytics event and delegate to
 * the injected windows handler. UpdateWindow copies a window's visibility into its property and
 * recomputes back-button and camera state from the visible panels.
 */
using System;
using System.Collections.Generic;
using EZData;
using QuaneRel.Common;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer;
using QuaneRel.Contexts.TopScreen;
using QuaneRel.FuseboxxAds;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.UI.Menu.Leagues;
using Ninject;
using UnityClient;
using UnityClient.UI;
using UnityEngine;

public class WindowsHandlerContext : Context, IWindowsHandlerContext {
	/// <summary>
	/// Delay handed to the windows handler on back; at its default of 0 the previous window opens
	/// at once.
	/// </summary>
	public static float OPEN_PREVIOUS_WINDOW_DELAYINMILLISEC;

	/// <summary>
	/// Keyed by panel name; Dictionary.Add throws on a repeated name, so each injected setter that
	/// registers a panel can run only once.
	/// </summary>
	private readonly Dictionary<string, Property<bool>> _properties = new Dictionary<string, Property<bool>> ();
	/// <summary>
	/// UpdateWindow reads this by indexer, which throws KeyNotFoundException for a window with no
	/// entry.
	/// </summary>
	private readonly Dictionary<IWindow, Property<bool>> PropertiesDictionary = new Dictionary<IWindow, Property<bool>> ();
	private readonly IWindowsHandler _windowsHandler;
	private readonly AdManager _adManager;

	public event Action BackBtnPressed;

	public WindowsHandlerContext (IWindowsHandler windowsHandler, HeaderContext Header, AdManager adManager) {
		this._windowsHandler = windowsHandler;
		this.Header = Header;
		this._adManager = adManager;
		this._properties.Add ("Panel - Main", MainVisibleProperty);
		this.MainVisibleProperty.OnChange += mainVisibleProperty_OnChange;
		this._properties.Add ("Footer", FooterVisibleProperty);
        // OrbitCamera starts false, so the setter sees no change and makes no camera call here; it
        // turns on once all levels are loaded.
        OrbitCamera = false;
		LevelLoaderListener.Instance.AllLevelsLoaded += OnAllLevelsLoaded;
		LoadingManager.singleton.Hide ();
		// This and the two subscriptions above are removed again in Dispose.
		this._windowsHandler.OnStoreClosed += OnStoreClosed;
	}

	private void mainVisibleProperty_OnChange() {
		if (MainVisibleProperty.GetValue()) {
			// A hidden main panel is moved 10000 units up rather than deactivated, and returned to
			// the origin when shown.
			MainPosition = Vector3.zero;
		} else {
			MainPosition = new Vector3(0f, 10000f, 0f);
		}
	}

	private void OnWindowShowed(string name)
	{
		// Entering the main panel sets the analytics screen parameter and tries the main-menu ad
		// zone; entering the store tries the shop ad zone; every name is logged.
		if (name.Equals("Panel - Main"))
		{
			FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Main_Menu);
			_adManager.TryShowAdByZone(AdZone.MAIN_MENU_ENTER);
		}
		if (name.Equals("Panel - Store"))
		{
			_adManager.TryShowAdByZone(AdZone.SHOP_ENTER);
		}
		SimpleLogger.Logger.Log("window " + name);
	}

	private void OnStoreClosed () {
	}

	private void OnAllLevelsLoaded () {
		OrbitCamera = true;
	}

	public void RegisterWindow (IWindow window ) {
	}

	#region MainVisible

	private readonly Property<bool> _privateMainVisibleProperty = new Property<bool> ();
	public Property<bool> MainVisibleProperty { get { return _privateMainVisibleProperty; } }

	public bool MainVisible {
		get { return MainVisibleProperty.GetValue (); }
		set { MainVisibleProperty.SetValue (value, false); }
	}

	#endregion

	#region MainPosition

	private readonly Property<Vector3> _privateMainPositionProperty = new Property<Vector3> ();
	public Property<Vector3> MainPositionProperty { get { return _privateMainPositionProperty; } }

	public Vector3 MainPosition {
		get { return MainPositionProperty.GetValue (); }
		set { MainPositionProperty.SetValue (value, false); }
	}

	#endregion

	#region OrbitCamera

	private readonly Property<bool> _privateOrbitCameraProperty = new Property<bool> ();

	public Property<bool> OrbitCameraProperty { get { return _privateOrbitCameraProperty; } }

	public bool OrbitCamera {
		get { return OrbitCameraProperty.GetValue (); }
		set {
			// The camera is notified only when the value changes, so repeated assignments of the
			// same value from UpdateWindow make no camera call.
			if (value != OrbitCameraProperty.GetValue ()) {
				ObserveCamera.singleton.OrbitCameraStateChange (value);
				OrbitCameraProperty.SetValue (value, false);
			}
		}
	}

	#endregion

	#region OrbitCameraScale

	private readonly Property<Vector3> _privateOrbitCameraScaleProperty = new Property<Vector3> ();
	public Property<Vector3> OrbitCameraScaleProperty { get { return _privateOrbitCameraScaleProperty; } }

	public Vector3 OrbitCameraScale {
		get { return OrbitCameraScaleProperty.GetValue (); }
		set { OrbitCameraScaleProperty.SetValue (value, false); }
	}

	#endregion

	#region HeaderVisible

	private readonly Property<bool> _privateHeaderVisibleProperty = new Property<bool> ();
	public Property<bool> HeaderVisibleProperty { get { return _privateHeaderVisibleProperty; } }

	public bool HeaderVisible {
		get { return HeaderVisibleProperty.GetValue (); }
		set { HeaderVisibleProperty.SetValue (value, false); }
	}

	#endregion

	#region ArmoryVisible

	private readonly Property<bool> _privateArmoryVisibleProperty = new Property<bool> ();
	public Property<bool> ArmoryVisibleProperty { get { return _privateArmoryVisibleProperty; } }

	public bool ArmoryVisible {
		get { return ArmoryVisibleProperty.GetValue (); }
		set { ArmoryVisibleProperty.SetValue (value, false); }
	}

	#endregion

	#region FooterVisible

	private readonly Property<bool> _privateFooterVisibleProperty = new Property<bool> ();
	public Property<bool> FooterVisibleProperty { get { return _privateFooterVisibleProperty; } }

	#endregion

	#region StoreVisible

	private readonly Property<bool> _privateStoreVisibleProperty = new Property<bool> ();
	public Property<bool> StoreVisibleProperty { get { return _privateStoreVisibleProperty; } }

	#endregion

	/// <summary>
	/// Statistic is only held for binding; unlike the panels below it is not added to the name map.
	/// </summary>
	public readonly VariableContext<StatisticContext> StatWindowEzVariableContext = new VariableContext<StatisticContext> (null);

	[Inject]
	public StatisticContext Statistic { get { return StatWindowEzVariableContext.Value; } set { StatWindowEzVariableContext.Value = value; } }

	#region BackButtonVisible

	private readonly Property<bool> _privateBackButtonVisibleProperty = new Property<bool> ();
	public Property<bool> BackButtonVisibleProperty { get { return _privateBackButtonVisibleProperty; } }

	public bool BackButtonVisible {
		get { return BackButtonVisibleProperty.GetValue (); }
		set { BackButtonVisibleProperty.SetValue (value, false); }
	}

	#endregion

	#region MatchSelector

	public readonly VariableContext<MatchSelectorContext> MatchSelectorEzVariableContext = new VariableContext<MatchSelectorContext> (null);

	[Inject]
	public MatchSelectorContext MatchSelector { get { return MatchSelectorEzVariableContext.Value; } set {
			// Each injected panel setter stores the context for binding, then registers its
			// visibility property under the panel's name, reading it from the context just stored.
			MatchSelectorEzVariableContext.Value = value;
			_properties.Add ("Panel - Match Selector", MatchSelector.VisibleProperty);
		} }

	#endregion

   #region HeroesScreen

	public readonly VariableContext<HeroesScreenContext> HeroesScreenEzVariableContext = new VariableContext<HeroesScreenContext> (null);

	[Inject]
	public HeroesScreenContext HeroesScreen { get { return HeroesScreenEzVariableContext.Value; } set {
			HeroesScreenEzVariableContext.Value = value;
			_properties.Add ("Panel - Heroes", HeroesScreen.VisibleProperty);
		} }

	#endregion

	#region SelectColorContext

	public readonly VariableContext<SelectColorContext> SelectColorContextEzVariableContext = new VariableContext<SelectColorContext> (null);

	[Inject]
	public SelectColorContext SelectColorContext { get { return SelectColorContextEzVariableContext.Value; } set {
			SelectColorContextEzVariableContext.Value = value;
			// This panel registers ActiveProperty rather than VisibleProperty, as do Stat 2.0,
			// TopScreen, League and Options below.
			_properties.Add ("Panel - Select Color", SelectColorContext.ActiveProperty);
		} }

	#endregion

	#region AbilityLibrary

	public readonly VariableContext<Abilities.Menu.AbilityLibrary> AbilityLibraryEzVariableContext = new VariableContext<Abilities.Menu.AbilityLibrary> (null);

	[Inject]
	public Abilities.Menu.AbilityLibrary AbilityLibrary { get { return AbilityLibraryEzVariableContext.Value; } set {
			AbilityLibraryEzVariableContext.Value = value;
			_properties.Add ("Panel - Abilities library", AbilityLibrary.VisibleProperty);
		} }

	#endregion

    #region CreateBadgeScreenContext

    public readonly VariableContext<BadgeScreenContext> BadgeScreenEzVariableContext = new VariableContext<BadgeScreenContext> (null);

    [Inject]
    public BadgeScreenContext BadgeScreen { get { return BadgeScreenEzVariableContext.Value; } set {
            BadgeScreenEzVariableContext.Value = value;
            _properties.Add ("Panel - CreateEmblem", BadgeScreen.VisibleProperty);
        } }

	#endregion

	#region IapStore

	public readonly VariableContext<StoreContext> IapStoreEzVariableContext = new VariableContext<StoreContext> (null);

	[Inject]
	public StoreContext IapStore { get { return IapStoreEzVariableContext.Value; } set {
			IapStoreEzVariableContext.Value = value;
			// Registered as "Panel - Store", the same name OnWindowShowed matches for the shop ad.
			_properties.Add ("Panel - Store", IapStore.VisibleProperty);
		} }

	#endregion

	public void OpenStoreWindow () {
		AudioManager.Instance.PlayUISound (MenuSound.UI.Click);
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("currency");
		FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Currency_tab_gold);
		// The back button is shown at once, without waiting for UpdateWindow to recompute it.
		_windowsHandler.OpenStoreWindow ();
		BackButtonVisible = true;
	}

	#region MyStatisticsPanel

	public readonly VariableContext<StatContext> MyStatisticsPanelEzVariableContext = new VariableContext<StatContext> (null);

	[Inject]
	public StatContext Statistics { get { return MyStatisticsPanelEzVariableContext.Value; } set {
			MyStatisticsPanelEzVariableContext.Value = value;
			_properties.Add ("Panel - Stat 2.0", Statistics.ActiveProperty);
		} }

	#endregion

	#region TopScreen

	public readonly VariableContext<TopScreenContext> TopScreenEzVariableContext = new VariableContext<TopScreenContext> (null);

	[Inject]
	public TopScreenContext TopScreen { get { return TopScreenEzVariableContext.Value; } set {
			TopScreenEzVariableContext.Value = value;
			_properties.Add ("Panel - TopScreen", TopScreen.ActiveProperty);
		} }

	#endregion

	#region League

	public readonly VariableContext<LeagueContext> LeagueEzVariableContext = new VariableContext<LeagueContext> (null);

	[Inject]
	public LeagueContext League {
		get { return LeagueEzVariableContext.Value; }
		set {
			LeagueEzVariableContext.Value = value;
			_properties.Add ("Panel - League", League.ActiveProperty);
		}
	}

	#endregion

	#region friendBar

	public readonly VariableContext<SocialBarContext> SocialBarContextEzVariableContext = new VariableContext<SocialBarContext> (null);

	[Inject]
	public SocialBarContext SocialBarContext { get { return SocialBarContextEzVariableContext.Value; } set { SocialBarContextEzVariableContext.Value = value; } }

	#endregion

	#region options

	public readonly VariableContext<Options.OptionsContext> OptionsPanelEzVariableContext = new VariableContext<Options.OptionsContext> (null);

	[Inject]
	public Options.OptionsContext OptionsPanel { get { return OptionsPanelEzVariableContext.Value; } set {
			OptionsPanelEzVariableContext.Value = value;
			_properties.Add ("Panel - Options", OptionsPanel.ActiveProperty);
		} }

	#endregion
	#region matchScoreContext

	public readonly VariableContext<UI.Menu.Score.ScoreContext> ScoreContextEzVariableContext = new VariableContext<UI.Menu.Score.ScoreContext> (null);

	[Inject]
	public UI.Menu.Score.ScoreContext ScoreContext { get { return ScoreContextEzVariableContext.Value; } set {
			ScoreContextEzVariableContext.Value = value;
			// The score panel's visibility also hides the back button in UpdateWindow.
			_properties.Add ("Panel - Match Score", ScoreContext.VisibleProperty);
		} }

	#endregion

	public void OpenPreviousWindow () {
		AudioManager.Instance.PlayUISound (MenuSound.UI.BackClick);
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("back");
		// The handler's switch may be delayed, but BackBtnPressed is raised right after this call,
		// so with a positive delay listeners run before the previous window is shown.
		this._windowsHandler.OpenPreviousWindow (OPEN_PREVIOUS_WINDOW_DELAYINMILLISEC);
		if (BackBtnPressed != null) {
			BackBtnPressed ();
		}
	}

	private HeaderContext Header { get; set; }

	public void UpdateWindow (IWindow window ) {
		var visibleProperty = PropertiesDictionary[window];
		// Written only on a difference, so an unchanged window causes no property change.
		if (visibleProperty.GetValue () != window.Visible) {
			visibleProperty.SetValue (window.Visible, false);
		}

		// The back button shows on every panel except the main and score panels; ScoreContext must
		// already be injected for this read.
		BackButtonVisible = !MainVisible && !ScoreContext.Visible;

		// The orbit camera runs while the main, heroes, select-color or options panel is visible;
		// those three contexts must be injected before the first update.
		OrbitCamera = MainVisible || HeroesScreen.Visible || SelectColorContext.Visible || OptionsPanel.Visible;
        // The camera is told separately whether the heroes screen is visible.
        ObserveCamera.singleton.UpdateWindow(HeroesScreen.Visible);
	}

	public void Dispose () {
		// Undoes the three subscriptions made in the constructor.
		this.MainVisibleProperty.OnChange -= this.mainVisibleProperty_OnChange;
		LevelLoaderListener.Instance.AllLevelsLoaded -= OnAllLevelsLoaded;
		this._windowsHandler.OnStoreClosed -= OnStoreClosed;
	}
}
