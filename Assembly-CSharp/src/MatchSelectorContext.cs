/*
 * Drives a match-selection screen. It keeps a chosen GameMode stored in PlayerPrefs under
 * "MatchGameMode", three ExactlyMatchContext panels, and EZData-bound values (tab, title, price,
 * description, FnK) for the view. The constructor reads the stored mode and picks the tab.
 * Initialize relies on the injected panels, so it sets up those panels and fills the map list.
 * Turning Visible on registers UI events, and the first show replays the stored mode through a
 * Select method, which writes the mode back and swaps MapManager's current map. PlayPressed copies
 * player stats into ScoreContext before raising PlayBtnPressed.
 */
using System;
using UniRx;
using EZData;
using QuaneRel.InGame;
using QuaneRel.UI.Menu.Heroes;
using Ninject;
using Ninject.Parameters;
using Tutorial.EventSystem;
using UI.Menu.Score;
using UnityClient;
using UnityClient.Flush;
using UnityClient.GameMatch;
using UnityClient.UI;
using UnityEngine;

public class MatchSelectorContext : Context, IDisposable, IInitializable, IFlushable, ITutorialEventObservable
{
    /// <summary>
    /// The three panels share one type and are told apart only by the Visible and GameMode values
    /// that Initialize gives them; only PersonalContext follows this screen's Visible.
    /// </summary>
    [Inject] public ExactlyMatchContext PersonalContext { get; set; }
    [Inject] public ExactlyMatchContext TeamContext { get; set; }
    [Inject] public ExactlyMatchContext FnKContext { get; set; }
    [Inject] public IWindowsHandler WindowsHandler { get; set; }
    [Inject] public HeroesGridContext HeroGrid { get; set; }
    [Inject] public FlushHandler FlushHandler { get; set; }
    /// <summary>
    /// Raised at the end of PlayPressed, after the ScoreContext snapshot; it is null when nothing
    /// has subscribed, which PlayPressed checks before calling it.
    /// </summary>
    public event Action PlayBtnPressed;
    private readonly INetworkManager _networkManager;
    private readonly IKernel _kernel;

    /// <summary>
    /// Runs before the [Inject] properties can be set, so it touches only MapManager, PlayerPrefs
    /// and its own bound values; the panels are first used in Initialize and the Visible handler.
    /// </summary>
    public MatchSelectorContext(INetworkManager networkManager, IKernel kernel)
    {
        _networkManager = networkManager;
        _kernel = kernel;
        MapManager.Instance.Configure();
        // Both Asia flag modes share the MAP_ASIA title; otherwise the key is built from the
        // selected map's name up to its first underscore, upper-cased, so a name such as
        // forest_night gives MAP_FOREST.
        Title = MapManager.Instance.Current.GameMode == GameMode.CaptureTheAsiaFlag || MapManager.Instance.Current.GameMode == GameMode.JumpMatchCaptureAsiaFlag
            ? Language.Get("MAP_ASIA", "localization")
            : Language.Get("MAP_" + MapManager.Instance.Selected.Name.Split('_')[0].ToUpper(), "localization");
        
        // Only a first start stores Team, so its first tab is "teamdeathmatch"; a stored choice is
        // kept.
        if (!PlayerPrefs.HasKey("MatchGameMode"))
        {
            PlayerPrefs.SetInt("MatchGameMode", (int)GameMode.Team);
            PlayerPrefs.Save();
        }

        // The stored int is narrowed to byte before the enum cast, so only its low 8 bits count: a
        // stored 258 would read as 2.
        _gameMode = (GameMode) (byte) PlayerPrefs.GetInt("MatchGameMode", (int)GameMode.Team);

        // DeathmatchFacebook and Deathmatch share the "deathmatch" tab. Any mode not listed, including both
        // flag modes, falls back to "flag".
        CurrentTab = _gameMode == GameMode.DeathmatchFacebook ||_gameMode == GameMode.Deathmatch
            ? "deathmatch" 
            : _gameMode == GameMode.Team
            ? "teamdeathmatch"
            : _gameMode == GameMode.TeamControlArea
            ? "points"
            : _gameMode == GameMode.CastleDefense
            ? "nexus"
            : "flag";

        // Dispose removes this handler again; without the subscription the personal panel, the
        // analytics events and the first-show setup would never follow Visible.
        VisibleProperty.OnChange += visibleProperty_OnChange;
    }

    /// <summary>
    /// Mirrors Visible onto the personal panel. On show it sends the maps events, the last one
    /// tagged with the current Title, then runs OnShow. On hide it saves PlayerPrefs, which puts on
    /// disk the mode that the Select methods only set with SetInt.
    /// </summary>
    private void visibleProperty_OnChange()
    {
        PersonalContext.Visible = Visible;
        if (Visible) 
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("maps");
            FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Maps);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("map_"+ Title);
            OnShow();
        }
        else
        {
            PlayerPrefs.Save();
        }
    }

    public void Initialize()
    {
        MapManager.Instance.ReloadCurrentFromPlayerPrefs();
        FlushHandler.AddFlushable(this);
        PersonalContext.Visible = false;
        PersonalContext.GameMode = GameMode.Deathmatch;
        TeamContext.Visible = false;
        TeamContext.GameMode = GameMode.Team;
        FnKContext.Visible = false;
        FnKContext.GameMode = GameMode.Jump;
        RequireLabel = Language.Get("MAR_ENTER_REQUIREMENT", "localization");
        SetMaps();
    }

    private void OnShow()
    {
        // A reminder count below 3 is raised straight to 4 and stored, so 0 becomes 4; counts of 3
        // or more are left as they are.
        if (CustomAnalyticsHandler.Instance.Data.GotoMapReminderCount < 3)
        {
            CustomAnalyticsHandler.Instance.Data.GotoMapReminderCount = 4;
            CustomAnalyticsHandler.Instance.Store();
        }

        // The mode replay runs once per instance, guarded by _firstShow, so later shows keep
        // whatever tab the user last picked.
        if (_firstShow)
        {
            ShowPersonal();
            // Read again because any Select call made since construction may have stored a newer
            // mode.
            _gameMode = (GameMode)(byte)PlayerPrefs.GetInt("MatchGameMode", (int)GameMode.Team);

            switch (_gameMode)
            {
                // DeathmatchFacebook is stored back as Deathmatch, because DeathmatchSelect always writes
                // Deathmatch.
                case GameMode.DeathmatchFacebook:
                case GameMode.Deathmatch:
                    DeathmatchSelect();
                    break;
                case GameMode.Team:
                    TeamDeathmatchSelect();
                    break;
                case GameMode.TeamControlArea:
                    ControlPointsSelect();
                    break;
                case GameMode.CastleDefense:
                    DestroyNexusSelect();
                    break;
                // Both flag modes are stored back as TeamFlag. Unknown values fall back to
                // deathmatch.
                case GameMode.TeamFlag:
                case GameMode.GuildTeamFlag:
                    CaptureFlagSelect();
                    break;
                default:
                    DeathmatchSelect();
                    break;
            }

            _firstShow = false;
        }
    }

    /// <summary>
    /// Shows only the personal panel and hides the team and FnK panels.
    /// </summary>
    public void ShowPersonal()
    {
        PersonalContext.Visible = true;
        TeamContext.Visible = false;
        FnKContext.Visible = false;
    }

    /// <summary>
    /// Each Select method sets the tab, the mode and its PlayerPrefs entry, then swaps the current
    /// map. The entry reaches disk only at a later PlayerPrefs.Save, as on hide or in Fight.
    /// </summary>
    public void DeathmatchSelect()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
        CurrentTab = "deathmatch";
        _gameMode = GameMode.Deathmatch;
        PlayerPrefs.SetInt("MatchGameMode", (int) _gameMode);
        GameModeChanged();
    }

    public void TeamDeathmatchSelect()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
        CurrentTab = "teamdeathmatch";
        _gameMode = GameMode.Team;
        PlayerPrefs.SetInt("MatchGameMode", (int) _gameMode);
        GameModeChanged();
    }

    public void ControlPointsSelect()
    {
        CurrentTab = "points";
        _gameMode = GameMode.TeamControlArea;
        PlayerPrefs.SetInt("MatchGameMode", (int) _gameMode);
        GameModeChanged();
    }

    public void DestroyNexusSelect()
    {
        CurrentTab = "nexus";
        _gameMode = GameMode.CastleDefense;
        PlayerPrefs.SetInt("MatchGameMode", (int) _gameMode);
        GameModeChanged();
    }

    public void CaptureFlagSelect()
    {
        CurrentTab = "flag";
        _gameMode = GameMode.TeamFlag;
        PlayerPrefs.SetInt("MatchGameMode", (int) _gameMode);
        GameModeChanged();
    }

    /// <summary>
    /// Replaces MapManager's current map with the one FindByModeToFitSelected returns for the new
    /// mode. The FnK flag reaches Current only through the FnK setter, so a newly swapped-in map
    /// gets it only when FnK is assigned again, as MapSelected does.
    /// </summary>
    private void GameModeChanged()
    {
        MapManager.Instance.Current = MapManager.Instance.FindByModeToFitSelected(_gameMode);
    }

    /// <summary>
    /// Toggles FnK; the setter also copies the new value onto the current map's IsFacebookBattle.
    /// </summary>
    public void SelectFnK()
    {
        FnK = !FnK;
    }

    /// <summary>
    /// FnK cannot be used on Deathmatch maps.
    /// </summary>
    public void MapSelected(MapContext map)
    {
        // Copies the picked map's price, title and description into the bound values the view
        // shows.
        PotionPrice = map.PotionPrice;
        Title = map.Title;
        Description = map.Description;
        // Every mode other than Deathmatch enables FnK, and that includes DeathmatchFacebook.
        FnKenabled = map.Map.GameMode != GameMode.Deathmatch;
        // Assigning FnK to itself re-runs the setter, which writes the unchanged flag onto
        // whatever map is now MapManager's current one.
        FnK = FnK;
    }

    /// <summary>
    /// Only Team maps are added, all into the personal panel and all bound to TeamContext.
    /// The team and FnK panels still build paginators over their own lists.
    /// </summary>
    private void SetMaps()
    {
        foreach (Map map in MapManager.Instance.Maps)
        {
            var gamemode = map.GameMode;
            if (gamemode != GameMode.Team)
                continue;

            // Each map becomes a MapContext built through the kernel, with ConstructorArgument
            // values named map and match passed to its constructor.
            PersonalContext.Maps.Add(_kernel.Get<MapContext>(new ConstructorArgument("map", map), new ConstructorArgument("match", TeamContext)));
        }

        // The paginators are built after the list is filled, so they cover every added map.
        PersonalContext.BuildPaginators();
        TeamContext.BuildPaginators();
        FnKContext.BuildPaginators();
    }

    public void PlayPressed()
    {
        // Hero stock, hero XP, user XP, coins and gold go into ScoreContext statics before the
        // event fires, so they hold values from before the match. This needs HeroGrid.CurrentHero
        // and the client's user to be set.
        ScoreContext.CharacterStockBeforeMatch = HeroGrid.CurrentHero.CurrentStock;
        ScoreContext.MaxCapBeforeMatch = HeroGrid.CurrentHero.MaxStock;
        ScoreContext.UserXpBeforeMatch = _networkManager.Client.User.DbEntity.XP;
        ScoreContext.CharacterXpBeforeMatch = HeroGrid.CurrentHero.Character.PublicInfo.XP;
        ScoreContext.CoinsBeforeMatch = _networkManager.Client.User.DbEntity.Coins;
        ScoreContext.CrystalsBeforeMatch = _networkManager.Client.User.DbEntity.Gold;

        if(PlayBtnPressed != null)
            PlayBtnPressed();        
    }

    /// <summary>
    /// Registered with FlushHandler in Initialize; clears the Icon of every map in all three
    /// panels.
    /// </summary>
    public void Flush()
    {
        foreach (MapContext map in PersonalContext.Maps.Items)
            map.Icon = null;
        foreach (MapContext map in TeamContext.Maps.Items)
            map.Icon = null;
        foreach (MapContext map in FnKContext.Maps.Items)
            map.Icon = null;
    }

    /// <summary>
    /// Plays the click, logs the battle UI event and saves PlayerPrefs, so the last selected mode
    /// is on disk.
    /// </summary>
    public void Fight()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("battle");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Each bindable value below pairs a readonly EZData.Property, exposed for binding, with a
    /// plain wrapper that reads with GetValue and writes with SetValue using rebroadcast false.
    /// </summary>
    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    public bool Visible {
        get { return VisibleProperty.GetValue (); }
        set { VisibleProperty.SetValue (value, rebroadcast:false); }
    }
    private readonly EZData.Property<string> _privateCurrentTabProperty = new EZData.Property<string>();
    public EZData.Property<string> CurrentTabProperty { get { return _privateCurrentTabProperty; } }
    public string CurrentTab {
        get { return CurrentTabProperty.GetValue (); }
        set { CurrentTabProperty.SetValue (value, rebroadcast:false); }
    }
    private readonly EZData.Property<string> _privateTitleProperty = new EZData.Property<string>();
    public EZData.Property<string> TitleProperty { get { return _privateTitleProperty; } }
    public string Title {
        get { return TitleProperty.GetValue (); }
        set { TitleProperty.SetValue (value, rebroadcast:false); }
    }
    private readonly EZData.Property<int> _privatePotionPriceProperty = new EZData.Property<int>();
    public EZData.Property<int> PotionPriceProperty { get { return _privatePotionPriceProperty; } }
    public int PotionPrice {
        get { return PotionPriceProperty.GetValue (); }
        set { PotionPriceProperty.SetValue (value, rebroadcast:false); }
    }
    private readonly EZData.Property<string> _privateDescriptionProperty = new EZData.Property<string>();
    public EZData.Property<string> DescriptionProperty { get { return _privateDescriptionProperty; } }
    public string Description {
        get { return DescriptionProperty.GetValue (); }
        set { DescriptionProperty.SetValue (value, rebroadcast:false); }
    }
    private readonly EZData.Property<string> _privateRequireLabelProperty = new EZData.Property<string>();
    public EZData.Property<string> RequireLabelProperty { get { return _privateRequireLabelProperty; } }
    public string RequireLabel {
        get { return RequireLabelProperty.GetValue (); }
        set { RequireLabelProperty.SetValue (value, rebroadcast:false); }
    }
    private readonly EZData.Property<bool> _privateFnKenabledProperty = new EZData.Property<bool>();
    public EZData.Property<bool> FnKenabledProperty { get { return _privateFnKenabledProperty; } }
    public bool FnKenabled {
        get { return FnKenabledProperty.GetValue (); }
        set { FnKenabledProperty.SetValue (value, rebroadcast:false); }
    }
    private readonly EZData.Property<bool> _privateFnKProperty = new EZData.Property<bool>();
    public EZData.Property<bool> FnKProperty { get { return _privateFnKProperty; } }
    public bool FnK {
        get { return FnKProperty.GetValue (); }
        set { FnKProperty.SetValue (value, rebroadcast:false);
            // Besides storing the value, the setter writes it onto MapManager's current map, so
            // Current must be set whenever FnK is assigned.
            MapManager.Instance.Current.IsFacebookBattle = value;
        }
    }
    /// <summary>
    /// The mode last chosen; the constructor and OnShow read it from PlayerPrefs, and each Select
    /// method sets it.
    /// </summary>
    private GameMode _gameMode;
    /// <summary>
    /// Cleared at the end of the first OnShow, so the stored mode is replayed only once.
    /// </summary>
    private bool _firstShow = true;
    /// <summary>
    /// Undoes the Visible subscription made in the constructor and destroys the three panels.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= visibleProperty_OnChange;
        PersonalContext.Destroy();
        TeamContext.Destroy();
        FnKContext.Destroy();
    }
    /// <summary>
    /// Observers subscribe to TutorialEvent through ITutorialEventObservable.
    /// </summary>
    private readonly Subject<TutorialEventInfo> _tutorialEvent = new Subject<TutorialEventInfo>();
    public Subject<TutorialEventInfo> TutorialEvent { get { return _tutorialEvent; } }
}
