/*
 * Backs a leaderboard panel that shows where the user and the user's guild stand in their leagues,
 * as bindable values for the view. The constructor subscribes to tournament and guild events on
 * the network client, seeds Items with one placeholder context and starts the tournament-top
 * loader. Configure then reads guild membership, builds the previous, current and next league
 * info, and uses the placeholder's bound GameObject to find the grid and scroll rect. After that,
 * a one-minute and a ten-second UniRx timer keep reloading. The grid's child 0 goes with player
 * data and child 1 with clan data, and Switch, Scroll and OpenBoard pick a child by which one sits
 * nearest the grid's parent.
 */
using System;
using System.Linq;
using QuaneRel.Client;
using QuaneRel.Client.Tournaments;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Leaderboards.Loaders;
using QuaneRel.MasterServer.Tournament;
using QuaneRel.Operations.Master;
using QuaneRel.UI.Menu.Leagues;
using Ninject;
using EZData;
using UnityEngine;
using UniRx;
using UnityClient;
using UnityClient.Connection.Reconnect;
using UnityClient.UI;
using UnityEngine.UI;
using LeagueInfo = QuaneRel.UI.Menu.Leagues.LeagueProgress.LeagueInfo;

/// <summary>
/// Construct first, then call Configure once the view has bound Items, because Configure reads the
/// bound placeholder. Dispose undoes the constructor's subscriptions and the timers that Configure
/// starts.
/// </summary>
public class LeaderTopContext : Context, IConfigurable, IDisposable
{
    private readonly INetworkManager _networkManager;
    private readonly ReconnectManager _reconnectManager;
    /// <summary>
    /// Its TournamentTop supplies the user and guild counts for the position fractions, and stays
    /// null until the first load completes.
    /// </summary>
    private readonly TournamentTopLoader _tournamentTopLoader;
    /// <summary>
    /// grid and scrollRect stay null until LateInit finds a bound GameObject. Switch and the guild
    /// handlers check for null, but Scroll and OpenBoard read grid directly, so they need LateInit
    /// to have found it.
    /// </summary>
    private FooterGridLayoutGroup grid;
    private ScrollRect scrollRect;

    /// <summary>
    /// Ninject fills these by property injection after the constructor returns, so the constructor
    /// cannot use them.
    /// </summary>
    [Inject] public LeagueTimerContext Timer { get; set; }
    [Inject] public LeagueContext League { get; set; }
    [Inject] public IWindowsHandler WindowsHandler { get; set; }

    public LeaderTopContext(INetworkManager networkManager, TournamentTopLoader tournamentTopLoader)
    {
        _networkManager = networkManager;
        // Both flags start false, and the ten-second timer in Configure keeps retrying whichever
        // load has not yet set its flag to true.
        PlayersVisible = ClansVisible = false;
        // The view binds this placeholder to a GameObject inside the grid, and LateInit climbs
        // from it to the grid and scroll rect before clearing Items.
        Items.Add(new Context());
        Subscribe();
        _tournamentTopLoader = tournamentTopLoader;
        // The handler is attached before Load is called, so a result delivered while Load is still
        // running still reaches topLoader_OnLoaded.
        _tournamentTopLoader.OnLoaded += topLoader_OnLoaded;
        _tournamentTopLoader.Load();
    }

    public Collection<Context> Items
    {
        get { return _privateItems; }
    }

    /// <summary>
    /// Without a guild there is no clan view. Scrolling goes elastic, and Switch pins the grid to
    /// child 0, the player side.
    /// </summary>
    private void OnLeavedGuild(Guild.PublishedInfo info)
    {
        InGuild = false;
        if (scrollRect != null)
            scrollRect.movementType = ScrollRect.MovementType.Elastic;
        Switch();
    }

    /// <summary>
    /// Joining a guild clamps scrolling and builds the clan league info. Switch then flips the grid
    /// to the other child.
    /// </summary>
    private void OnEnteredGuild(Guild.PublishedInfo info)
    {
        InGuild = true;
        if (scrollRect != null)
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
        LoadTopClans();
        Switch();
    }

    /// <summary>
    /// Every handler added here hangs off the client's services and must be removed again in
    /// Unsubscribe.
    /// </summary>
    private void Subscribe()
    {
        _networkManager.Client.MasterService.TournamentService.OnTournamentRestarted += OnLeagueRestarted;
        _networkManager.Client.MasterService.TournamentService.OnUserPositionUpdated += OnLegPositionUpdated;
        
        _networkManager.Client.MasterService.GuildService.OnEnteredGuild += OnEnteredGuild;
        _networkManager.Client.MasterService.GuildService.OnLeavedGuild += OnLeavedGuild;
    }

    /// <summary>
    /// Pushes that arrive before the client is authenticated are dropped, because SetLegPosition01
    /// reads the client's user and guild data.
    /// </summary>
    private void OnLegPositionUpdated(TournamentService service, TournamentUserPosition res)
    {
        if (_networkManager.Client.State != ClientState.Authenticated)
            return;
        SetLegPosition01(res);
    }
    
    /// <summary>
    /// The response itself is not read. Its arrival means TournamentTop now holds counts, so
    /// positions are recomputed from the position the tournament service last stored.
    /// </summary>
    private void topLoader_OnLoaded(GetTournamentTopResponse result)
    {
        SetLegPosition01(_networkManager.Client.MasterService.TournamentService.UserPosition);
    }

    /// <summary>
    /// Turns a 1-based league rank into a 0..1 fraction, where first place is 1. With 50 users,
    /// rank 1 gives (50+1-1)/50 = 1.0 and rank 50 gives 1/50 = 0.02. Ranks outside the list are
    /// clamped to the 0..1 range. The same formula runs for the guild using its own count and rank.
    /// </summary>
    private void SetLegPosition01(TournamentUserPosition position)
    {
        // Until the loader has a top, position pushes are dropped. The later OnLoaded call
        // recomputes from the stored position, so nothing is lost.
        if (this._tournamentTopLoader == null || this._tournamentTopLoader.TournamentTop == null)
            return;
        
        var usersCount = _tournamentTopLoader.TournamentTop.LeagueUsers.Length;
        // An empty list gives 0 instead of dividing by zero.
        var posU = usersCount == 0 
            ? 0f 
            : Mathf.Clamp01((float) (usersCount + 1 - position.LeaguePosition) / (float) usersCount);

        // When the user's league number is at or above the Leagues value from static data, the
        // fraction is squeezed into the upper half. For example, 0.02 becomes 0.5 + 0.01 = 0.51,
        // and 1.0 stays 1.0.
        if (_networkManager.Client.User.DbEntity.League >= _networkManager.Client.StaticData.Leagues)
        {
            posU = 0.5f + 0.5f * posU;
        }
        
        Position01Player = posU;

        // The guild fraction follows the user's: guild count, GuildLeaguePosition, and
        // GuildLeagues as the threshold for the upper half.
        var guildCount = _tournamentTopLoader.TournamentTop.LeagueGuilds.Length;
        var posC = guildCount == 0
            ? 0f
            : Mathf.Clamp01((float) (guildCount + 1 - position.GuildLeaguePosition) / (float) guildCount);
        
        if (_networkManager.Client.MasterService.GuildService.Guild.League >= _networkManager.Client.StaticData.GuildLeagues)
        {
            posC = 0.5f + 0.5f * posC;
        }
        
        Position01Clan = posC;
    }

    /// <summary>
    /// A tournament restart rebuilds both sets of league info from current client data.
    /// </summary>
    private void OnLeagueRestarted(TournamentService service, TournamentService.TournamentRestartedEventArgs args)
    {
        LoadTopPlayers();
        LoadTopClans();
    }

    /// <summary>
    /// InGuild is read first because LateInit picks the scroll movement type from it and
    /// LoadTopClans does nothing without it. The loads run before LateInit clears Items.
    /// </summary>
    public void Configure()
    {
        InGuild = _networkManager.Client.MasterService.GuildService.InGuild;

        LoadTopPlayers();
        LoadTopClans();
        LateInit();

        // Both timer subscriptions go into _disposables, so Dispose stops them. This one refreshes
        // both league sets every minute regardless of flags.
        Observable.Interval(TimeSpan.FromMinutes(1)).Subscribe(_ =>
        {
            LoadTopPlayers();
            LoadTopClans();
        }).AddTo(_disposables);
        
        // Every ten seconds, loads that have not succeeded yet are retried. Once player data is
        // loaded and the user is in a guild, Switch flips the grid each tick, so the panel
        // alternates between the player and clan views.
        Observable.Interval(TimeSpan.FromSeconds(10)).Subscribe(_ =>
        {
            if (!PlayersVisible)
                LoadTopPlayers();
            if (!ClansVisible)
                LoadTopClans();
            if (PlayersVisible && InGuild)
            {
                Switch();
            }
        }).AddTo(_disposables);
    }

    /// <summary>
    /// Only the first item is inspected: its parent must carry FooterGridLayoutGroup and the grid's
    /// parent must carry ScrollRect. If nothing is bound yet, grid stays null and Switch does
    /// nothing. Items is cleared either way, and the method always returns true.
    /// </summary>
    private bool LateInit()
    {
        if (Items.GetItem(0) != null &&  Items.GetItem(0).BindedGameObject != null)
        {
            grid = Items.GetItem(0).BindedGameObject.transform.parent.GetComponent<FooterGridLayoutGroup>();
            scrollRect = grid.transform.parent.GetComponent<ScrollRect>();
            scrollRect.movementType = InGuild ? ScrollRect.MovementType.Clamped : ScrollRect.MovementType.Elastic;
        }

        Items.Clear();
        return true;
    }
    
    /// <summary>
    /// Picks the child whose position is nearest the grid's parent. Squared distance is enough for
    /// the comparison. The grid needs at least two children, and a tie goes to child 1.
    /// </summary>
    private int GetCurrentChild()
    {
        var pos1 = Vector3.SqrMagnitude(grid.transform.parent.position - grid.transform.GetChild(0).position);
        var pos2 = Vector3.SqrMagnitude(grid.transform.parent.position - grid.transform.GetChild(1).position);
        int currentChild;
        if (pos1 < pos2)
            currentChild = 0;
        else
            currentChild = 1;
        return currentChild;
    }
    
    /// <summary>
    /// The grid's Move call receives the chosen child transform.
    /// </summary>
    private void Switch()
    {
        if (grid != null)
        {
            if (InGuild)
            {
                int currentChild = GetCurrentChild();
                // (current + 1) % 2 maps 0 to 1 and 1 to 0, so the grid moves to whichever child
                // is not currently nearest.
                var indexToMove = (currentChild + 1) % 2;
                grid.Move(grid.transform.GetChild(indexToMove));
            }
            else
            {
                // Without a guild the grid is always sent to child 0, the player side, whatever it
                // showed before.
                grid.Move(grid.transform.GetChild(0));
            }
        }

    }

    /// <summary>
    /// Copies the fraction that belongs to the nearest child into Position01, so a single bound
    /// value follows whichever view is in front.
    /// </summary>
    public void Scroll()
    {
        int currentChild = GetCurrentChild();
        if (currentChild == 0)
            Position01 = Position01Player;
        else
            Position01 = Position01Clan;
    }
    
    /// <summary>
    /// After opening the League window, the search type is made to match the nearest child. Child 0
    /// moves it off Orden, and child 1 moves it off Player. SwitchSearchType is called only when
    /// the type is the mismatched one.
    /// </summary>
    public void OpenBoard()
    {
        WindowsHandler.ShowWindowByName(WindowType.League);
        var currentChild = GetCurrentChild();
        switch (currentChild)
        {
            case 0:
            {
                if (League.SearchType == SearchTypes.Orden)
                    League.SwitchSearchType();
                break;
            }
            case 1:
            {
                if (League.SearchType == SearchTypes.Player)
                    League.SwitchSearchType();
                break;
            }
        }
    }
    
    /// <summary>
    /// Builds previous, current and next league info from the user entity with offsets 1, 0 and -1.
    /// No server round trip is involved, so PlayersVisible always ends up true after the first
    /// call.
    /// </summary>
    private void LoadTopPlayers()
    {
        PrevLeague = new LeagueProgress.LeagueInfo(_networkManager.Client.User.DbEntity, _networkManager, 1);
        CurLeague = new LeagueProgress.LeagueInfo(_networkManager.Client.User.DbEntity, _networkManager, 0);
        NextLeague = new LeagueProgress.LeagueInfo(_networkManager.Client.User.DbEntity, _networkManager, -1);
        PlayersVisible = true;
    }
    
    /// <summary>
    /// Does nothing outside a guild, leaving ClansVisible as it was. A cached guild whose league
    /// number lies in 1..GuildLeagues is used directly. Otherwise the guild is fetched by Id, and
    /// each such call attaches a handler to a new request.
    /// </summary>
    private void LoadTopClans()
    {
        if (InGuild)
        {
            var leagueNum = _networkManager.Client.MasterService.GuildService.Guild.League;
            
            if (leagueNum >= 1 && leagueNum <= _networkManager.Client.StaticData.GuildLeagues)
            {
                PrevClanLeague = new LeagueProgress.LeagueInfo(_networkManager.Client.MasterService.GuildService.Guild, _networkManager, 1);
                CurClanLeague = new LeagueProgress.LeagueInfo(_networkManager.Client.MasterService.GuildService.Guild, _networkManager, 0);
                NextClanLeague = new LeagueProgress.LeagueInfo(_networkManager.Client.MasterService.GuildService.Guild, _networkManager, -1);
                ClansVisible = true;
            }
            else
            {
                // A response with no result, an invalid guild or an out-of-range league leaves
                // ClansVisible unchanged, so the ten-second timer asks again.
                _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(_networkManager.Client.MasterService.GuildService.Guild.Id)
                    .OnReceived += 
                    res =>
                    {
                        if (res.HasResult &&
                            res.Result.IsValid && res.Result.League >= 1 &&
                            res.Result.League <= _networkManager.Client.StaticData.GuildLeagues)
                        {
                            PrevClanLeague = new LeagueProgress.LeagueInfo(res.Result, _networkManager, 1);
                            CurClanLeague = new LeagueProgress.LeagueInfo(res.Result, _networkManager, 0);
                            NextClanLeague = new LeagueProgress.LeagueInfo(res.Result, _networkManager, -1);
                            ClansVisible = true;
                        }
                    };
            }
        }
    }
    
    #region Old

    /// <summary>
    /// Requests 100 users ranked by XP and shows a window of the last ten entries, with the user's
    /// own row appended when the user is not among them. Leagues and divisions shown are derived
    /// from the user's index in the result, not from server data.
    /// </summary>
    [Obsolete]
    private void LoadTopLeaguePlayers()
    {
        _networkManager.Client.MasterService.GetUsersByXP(100, false).OnReceived += (res) =>
        {
            if (res.HasResult)
            {
                LeagueItems.Clear();
                int myId = _networkManager.Client.User.DbEntity.Id;
                int length = res.Result.Length;
                int selfIndex = -1;
                // A linear scan for the user's Id; selfIndex stays -1 when the user is not in the
                // result.
                for (int i = 0; i < length; i++)
                    if (res.Result[i].Id == myId)
                    {
                        selfIndex = i;
                        break;
                    }

                // True when the user is not in the last ten, which includes not being found at
                // all. With 100 results, selfIndex -1 gives -1 < 90, which is true.
                bool needAddMe = selfIndex < Mathf.Max(0, length - 10);
                // For selfIndex 95: league 95/10+1 = 10 and division 95%5+1 = 1. A user who is not
                // found gets 5 and 5.
                int mainLeague = selfIndex < 0 ? 5 : selfIndex / 10 + 1;
                int mainDivision = selfIndex < 0 ? 5 : selfIndex % 5 + 1;
                // With 100 results the window starts at 91 (nine rows) when the user's row is
                // appended later, and at 90 otherwise. j counts rows within the window from 0.
                for (int i = Mathf.Max(0, length - (needAddMe ? 9 : 10)), j = 0; i < length; i++, j++)
                {
                    bool curMy = i == selfIndex;
                    var player = res.Result[i];
                    if (curMy)
                        LeagueItems.Add(new LeagueTopContext(
                            DialogPopup.GREEN + _networkManager.Client.User.DbEntity.Nickname + DialogPopup.ENDCLR,
                            player.Country, mainLeague, mainDivision, curMy));
                    else
                        
                        LeagueItems.Add(new LeagueTopContext(
                            player.Nickname, player.Country,
                            j < 5 && mainDivision <= 1 && mainLeague != 1 ? mainLeague + 1 : mainLeague,
                            j < 5 ? (mainDivision <= 1 ? 5 : mainDivision - 1) : mainDivision, curMy));
                }

                // Appending the user's row brings a nine-row window back to ten rows.
                if (needAddMe)
                {
                    LeagueItems.Add(new LeagueTopContext(
                        DialogPopup.GREEN + _networkManager.Client.User.DbEntity.Nickname + DialogPopup.ENDCLR,
                        _networkManager.Client.User.DbEntity.Country, mainLeague, mainDivision, true));
                }

                LeagueVisible = true;
            }
            else
            {
                // A missing result hides the list and logs an error.
                LeagueVisible = false;
                SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Error, "No result from server for top users (E4201)");
            }
        };
    }

    #endregion
    
    /// <summary>
    /// Removes the loader handler and the four service handlers, then clears _disposables, which
    /// disposes both interval subscriptions.
    /// </summary>
    public void Dispose()
    {
        _tournamentTopLoader.OnLoaded -= topLoader_OnLoaded;
        Unsubscribe();
        _disposables.Clear();
    }

    private void Unsubscribe()
    {
        _networkManager.Client.MasterService.TournamentService.OnTournamentRestarted -= OnLeagueRestarted;
        _networkManager.Client.MasterService.TournamentService.OnUserPositionUpdated -= OnLegPositionUpdated;
        
        _networkManager.Client.MasterService.GuildService.OnEnteredGuild -= OnEnteredGuild;
        _networkManager.Client.MasterService.GuildService.OnLeavedGuild -= OnLeavedGuild;
    }

    private readonly Collection<Context> _privateItems = new Collection<Context>(true);
    /// <summary>
    /// Holds the interval subscriptions created in Configure.
    /// </summary>
    private readonly CompositeDisposable _disposables = new CompositeDisposable();

    /// <summary>
    /// Every bindable value below pairs a Property&lt;T&gt;, which the view binds to, with a plain
    /// property that reads and writes it.
    /// </summary>
    private readonly Property<bool> _privatePlayersVisibleProperty = new Property<bool>();

    public Property<bool> PlayersVisibleProperty
    {
        get { return _privatePlayersVisibleProperty; }
    }

    /// <summary>
    /// Set true by LoadTopPlayers; the ten-second timer reads it both to retry and to decide
    /// whether to flip the grid.
    /// </summary>
    public bool PlayersVisible
    {
        get { return PlayersVisibleProperty.GetValue(); }
        set { PlayersVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateClansVisibleProperty = new Property<bool>();

    public Property<bool> ClansVisibleProperty
    {
        get { return _privateClansVisibleProperty; }
    }

    /// <summary>
    /// Set true only after clan league info has been built, from the cached guild or from a fetched
    /// one.
    /// </summary>
    public bool ClansVisible
    {
        get { return ClansVisibleProperty.GetValue(); }
        set { ClansVisibleProperty.SetValue(value); }
    }
    
    private readonly Property<bool> _privateInGuildProperty = new Property<bool>();

    public Property<bool> InGuildProperty
    {
        get { return _privateInGuildProperty; }
    }

    /// <summary>
    /// Written by Configure and by the guild enter and leave handlers. It drives Switch,
    /// LoadTopClans, the timers and the scroll movement type.
    /// </summary>
    public bool InGuild
    {
        get { return InGuildProperty.GetValue(); }
        set { InGuildProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateLeagueVisibleProperty = new Property<bool>();

    public Property<bool> LeagueVisibleProperty
    {
        get { return _privateLeagueVisibleProperty; }
    }

    /// <summary>
    /// Written only by LoadTopLeaguePlayers: true after a result arrives, false when the request
    /// returns none.
    /// </summary>
    public bool LeagueVisible
    {
        get { return LeagueVisibleProperty.GetValue(); }
        set { LeagueVisibleProperty.SetValue(value); }
    }


    /// <summary>
    /// Player1 to Player5, with Avatar1 to Avatar5, make up five numbered player slots as bindable
    /// strings.
    /// </summary>
    private readonly Property<string> _privatePlayer1Property = new Property<string>();

    public Property<string> Player1Property
    {
        get { return _privatePlayer1Property; }
    }

    public string Player1
    {
        get { return Player1Property.GetValue(); }
        set { Player1Property.SetValue(value); }
    }

    private readonly Property<string> _privatePlayer2Property = new Property<string>();

    public Property<string> Player2Property
    {
        get { return _privatePlayer2Property; }
    }

    public string Player2
    {
        get { return Player2Property.GetValue(); }
        set { Player2Property.SetValue(value); }
    }

    private readonly Property<string> _privatePlayer3Property = new Property<string>();

    public Property<string> Player3Property
    {
        get { return _privatePlayer3Property; }
    }

    public string Player3
    {
        get { return Player3Property.GetValue(); }
        set { Player3Property.SetValue(value); }
    }

    private readonly Property<string> _privatePlayer4Property = new Property<string>();

    public Property<string> Player4Property
    {
        get { return _privatePlayer4Property; }
    }

    public string Player4
    {
        get { return Player4Property.GetValue(); }
        set { Player4Property.SetValue(value); }
    }

    private readonly Property<string> _privatePlayer5Property = new Property<string>();

    public Property<string> Player5Property
    {
        get { return _privatePlayer5Property; }
    }

    public string Player5
    {
        get { return Player5Property.GetValue(); }
        set { Player5Property.SetValue(value); }
    }

    private readonly Property<string> _privateAvatar1Property = new Property<string>();

    public Property<string> Avatar1Property
    {
        get { return _privateAvatar1Property; }
    }

    public string Avatar1
    {
        get { return Avatar1Property.GetValue(); }
        set { Avatar1Property.SetValue(value); }
    }

    private readonly Property<string> _privateAvatar2Property = new Property<string>();

    public Property<string> Avatar2Property
    {
        get { return _privateAvatar2Property; }
    }

    public string Avatar2
    {
        get { return Avatar2Property.GetValue(); }
        set { Avatar2Property.SetValue(value); }
    }

    private readonly Property<string> _privateAvatar3Property = new Property<string>();

    public Property<string> Avatar3Property
    {
        get { return _privateAvatar3Property; }
    }

    public string Avatar3
    {
        get { return Avatar3Property.GetValue(); }
        set { Avatar3Property.SetValue(value); }
    }

    private readonly Property<string> _privateAvatar4Property = new Property<string>();

    public Property<string> Avatar4Property
    {
        get { return _privateAvatar4Property; }
    }

    public string Avatar4
    {
        get { return Avatar4Property.GetValue(); }
        set { Avatar4Property.SetValue(value); }
    }

    private readonly Property<string> _privateAvatar5Property = new Property<string>();

    public Property<string> Avatar5Property
    {
        get { return _privateAvatar5Property; }
    }

    public string Avatar5
    {
        get { return Avatar5Property.GetValue(); }
        set { Avatar5Property.SetValue(value); }
    }

    /// <summary>
    /// The user's own row in the player list: name, avatar, place and a visibility flag.
    /// </summary>
    private readonly Property<string> _privateMyPlayerProperty = new Property<string>();

    public Property<string> MyPlayerProperty
    {
        get { return _privateMyPlayerProperty; }
    }

    public string MyPlayer
    {
        get { return MyPlayerProperty.GetValue(); }
        set { MyPlayerProperty.SetValue(value); }
    }

    private readonly Property<string> _privateMyAvatarProperty = new Property<string>();

    public Property<string> MyAvatarProperty
    {
        get { return _privateMyAvatarProperty; }
    }

    public string MyAvatar
    {
        get { return MyAvatarProperty.GetValue(); }
        set { MyAvatarProperty.SetValue(value); }
    }

    private readonly Property<string> _privateMyPlayerPlaceProperty = new Property<string>();

    public Property<string> MyPlayerPlaceProperty
    {
        get { return _privateMyPlayerPlaceProperty; }
    }

    public string MyPlayerPlace
    {
        get { return MyPlayerPlaceProperty.GetValue(); }
        set { MyPlayerPlaceProperty.SetValue(value); }
    }
    
    private readonly Property<bool> _privateMyPlayerVisibleProperty = new Property<bool>();
        
    public Property<bool> MyPlayerVisibleProperty
    {
        get { return _privateMyPlayerVisibleProperty; }
    }
        
    public bool MyPlayerVisible
    {
        get { return MyPlayerVisibleProperty.GetValue(); }
        set { MyPlayerVisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// Clan1 to Clan5, with Blazon1 to Blazon5, make up five numbered clan slots. MyClan, MyBlazon,
    /// MyClanPlace and MyClanVisible describe the user's own guild row.
    /// </summary>
    private readonly Property<string> _privateClan1Property = new Property<string>();

    public Property<string> Clan1Property
    {
        get { return _privateClan1Property; }
    }

    public string Clan1
    {
        get { return Clan1Property.GetValue(); }
        set { Clan1Property.SetValue(value); }
    }

    private readonly Property<string> _privateClan2Property = new Property<string>();

    public Property<string> Clan2Property
    {
        get { return _privateClan2Property; }
    }

    public string Clan2
    {
        get { return Clan2Property.GetValue(); }
        set { Clan2Property.SetValue(value); }
    }

    private readonly Property<string> _privateClan3Property = new Property<string>();

    public Property<string> Clan3Property
    {
        get { return _privateClan3Property; }
    }

    public string Clan3
    {
        get { return Clan3Property.GetValue(); }
        set { Clan3Property.SetValue(value); }
    }

    private readonly Property<string> _privateClan4Property = new Property<string>();

    public Property<string> Clan4Property
    {
        get { return _privateClan4Property; }
    }

    public string Clan4
    {
        get { return Clan4Property.GetValue(); }
        set { Clan4Property.SetValue(value); }
    }

    private readonly Property<string> _privateClan5Property = new Property<string>();

    public Property<string> Clan5Property
    {
        get { return _privateClan5Property; }
    }

    public string Clan5
    {
        get { return Clan5Property.GetValue(); }
        set { Clan5Property.SetValue(value); }
    }

    private readonly Property<string> _privateBlazon1Property = new Property<string>();

    public Property<string> Blazon1Property
    {
        get { return _privateBlazon1Property; }
    }

    public string Blazon1
    {
        get { return Blazon1Property.GetValue(); }
        set { Blazon1Property.SetValue(value); }
    }

    private readonly Property<string> _privateBlazon2Property = new Property<string>();

    public Property<string> Blazon2Property
    {
        get { return _privateBlazon2Property; }
    }

    public string Blazon2
    {
        get { return Blazon2Property.GetValue(); }
        set { Blazon2Property.SetValue(value); }
    }

    private readonly Property<string> _privateBlazon3Property = new Property<string>();

    public Property<string> Blazon3Property
    {
        get { return _privateBlazon3Property; }
    }

    public string Blazon3
    {
        get { return Blazon3Property.GetValue(); }
        set { Blazon3Property.SetValue(value); }
    }

    private readonly Property<string> _privateBlazon4Property = new Property<string>();

    public Property<string> Blazon4Property
    {
        get { return _privateBlazon4Property; }
    }

    public string Blazon4
    {
        get { return Blazon4Property.GetValue(); }
        set { Blazon4Property.SetValue(value); }
    }

    private readonly Property<string> _privateBlazon5Property = new Property<string>();

    public Property<string> Blazon5Property
    {
        get { return _privateBlazon5Property; }
    }

    public string Blazon5
    {
        get { return Blazon5Property.GetValue(); }
        set { Blazon5Property.SetValue(value); }
    }

    private readonly Property<string> _privateMyClanProperty = new Property<string>();

    public Property<string> MyClanProperty
    {
        get { return _privateMyClanProperty; }
    }

    public string MyClan
    {
        get { return MyClanProperty.GetValue(); }
        set { MyClanProperty.SetValue(value); }
    }

    private readonly Property<string> _privateMyBlazonProperty = new Property<string>();

    public Property<string> MyBlazonProperty
    {
        get { return _privateMyBlazonProperty; }
    }

    public string MyBlazon
    {
        get { return MyBlazonProperty.GetValue(); }
        set { MyBlazonProperty.SetValue(value); }
    }

    private readonly Property<string> _privateMyClanPlaceProperty = new Property<string>();

    public Property<string> MyClanPlaceProperty
    {
        get { return _privateMyClanPlaceProperty; }
    }

    public string MyClanPlace
    {
        get { return MyClanPlaceProperty.GetValue(); }
        set { MyClanPlaceProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateMyClanVisibleProperty = new Property<bool>();
        
    public Property<bool> MyClanVisibleProperty
    {
        get { return _privateMyClanVisibleProperty; }
    }
        
    public bool MyClanVisible
    {
        get { return MyClanVisibleProperty.GetValue(); }
        set { MyClanVisibleProperty.SetValue(value); }
    }
    
    private readonly Property<float> _privatePosition01Property = new Property<float>();

    public Property<float> Position01Property
    {
        get { return _privatePosition01Property; }
    }

    /// <summary>
    /// Written by Scroll with the player or clan fraction, depending on which grid child is
    /// nearest.
    /// </summary>
    public float Position01
    {
        get { return Position01Property.GetValue(); }
        set { Position01Property.SetValue(value); }
    }
    
    /// <summary>
    /// These league info contexts start as null and are replaced wholesale by LoadTopPlayers, not
    /// mutated in place.
    /// </summary>
    public readonly VariableContext<LeagueInfo> PrevLeagueEzVariableContext = new VariableContext<LeagueInfo>(null);
    public LeagueInfo PrevLeague
    {
        get { return PrevLeagueEzVariableContext.Value; }
        set { PrevLeagueEzVariableContext.Value = value; }
    }

    public readonly VariableContext<LeagueInfo> CurLeagueEzVariableContext = new VariableContext<LeagueInfo>(null);
    public LeagueInfo CurLeague
    {
        get { return CurLeagueEzVariableContext.Value; }
        set { CurLeagueEzVariableContext.Value = value; }
    }

    public readonly VariableContext<LeagueInfo> NextLeagueEzVariableContext = new VariableContext<LeagueInfo>(null);
    public LeagueInfo NextLeague
    {
        get { return NextLeagueEzVariableContext.Value; }
        set { NextLeagueEzVariableContext.Value = value; }
    }

    private readonly Property<float> _privatePosition01PlayerProperty = new Property<float>();

    public Property<float> Position01PlayerProperty
    {
        get { return _privatePosition01PlayerProperty; }
    }

    /// <summary>
    /// A value in 0..1 written by SetLegPosition01, limited to 0.5..1 when the user's league number
    /// reaches the Leagues value from static data.
    /// </summary>
    public float Position01Player
    {
        get { return Position01PlayerProperty.GetValue(); }
        set { Position01PlayerProperty.SetValue(value); }
    }
    
    /// <summary>
    /// These stay null until LoadTopClans builds them, which happens only while the user is in a
    /// guild.
    /// </summary>
    public readonly VariableContext<LeagueInfo> PrevClanLeagueEzVariableContext = new VariableContext<LeagueInfo>(null);
    public LeagueInfo PrevClanLeague
    {
        get { return PrevClanLeagueEzVariableContext.Value; }
        set { PrevClanLeagueEzVariableContext.Value = value; }
    }

    public readonly VariableContext<LeagueInfo> CurClanLeagueEzVariableContext = new VariableContext<LeagueInfo>(null);
    public LeagueInfo CurClanLeague
    {
        get { return CurClanLeagueEzVariableContext.Value; }
        set { CurClanLeagueEzVariableContext.Value = value; }
    }

    public readonly VariableContext<LeagueInfo> NextClanLeagueEzVariableContext = new VariableContext<LeagueInfo>(null);
    public LeagueInfo NextClanLeague
    {
        get { return NextClanLeagueEzVariableContext.Value; }
        set { NextClanLeagueEzVariableContext.Value = value; }
    }

    private readonly Property<float> _privatePosition01ClanProperty = new Property<float>();

    public Property<float> Position01ClanProperty
    {
        get { return _privatePosition01ClanProperty; }
    }

    /// <summary>
    /// The guild counterpart of Position01Player, using the guild count and GuildLeagues.
    /// </summary>
    public float Position01Clan
    {
        get { return Position01ClanProperty.GetValue(); }
        set { Position01ClanProperty.SetValue(value); }
    }
    
    private readonly Collection<LeagueTopContext> _privateLeagueItems = new Collection<LeagueTopContext>(true);

    /// <summary>
    /// Filled only by LoadTopLeaguePlayers, which clears it before each rebuild.
    /// </summary>
    public Collection<LeagueTopContext> LeagueItems
    {
        get { return _privateLeagueItems; }
    }

    [Obsolete]
    public class LeagueTopContext : Context
    {
        private readonly Property<string> _privatePlayerProperty = new Property<string>();

        public Property<string> PlayerProperty
        {
            get { return _privatePlayerProperty; }
        }

        public string Player
        {
            get { return PlayerProperty.GetValue(); }
            set { PlayerProperty.SetValue(value); }
        }

        private readonly Property<string> _privateCountryProperty = new Property<string>();

        public Property<string> CountryProperty
        {
            get { return _privateCountryProperty; }
        }

        public string Country
        {
            get { return CountryProperty.GetValue(); }
            set { CountryProperty.SetValue(value); }
        }

        private readonly Property<int> _privateLeagueProperty = new Property<int>();

        public Property<int> LeagueProperty
        {
            get { return _privateLeagueProperty; }
        }

        public int League
        {
            get { return LeagueProperty.GetValue(); }
            set { LeagueProperty.SetValue(value); }
        }

        private readonly Property<int> _privateDivisionProperty = new Property<int>();

        public Property<int> DivisionProperty
        {
            get { return _privateDivisionProperty; }
        }

        public int Division
        {
            get { return DivisionProperty.GetValue(); }
            set { DivisionProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateMyProperty = new Property<bool>();

        public Property<bool> MyProperty
        {
            get { return _privateMyProperty; }
        }

        public bool My
        {
            get { return MyProperty.GetValue(); }
            set { MyProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateMyPlayerPlaceProperty = new Property<string>();

        public Property<string> MyPlayerPlaceProperty
        {
            get { return _privateMyPlayerPlaceProperty; }
        }

        public string MyPlayerPlace
        {
            get { return MyPlayerPlaceProperty.GetValue(); }
            set { MyPlayerPlaceProperty.SetValue(value); }
        }
        
        /// <summary>
        /// country must not be null, since ToLower is called on it. The name arrives already
        /// wrapped in colour tags when it is the user's row.
        /// </summary>
        public LeagueTopContext(string player, string country, int league, int division, bool my, string myPlayerPlace = "")
        {
            Player = player;
            Country = country.ToLower();
            League = league;
            Division = division;
            My = my;
            MyPlayerPlace = myPlayerPlace;
        }
    }
}
