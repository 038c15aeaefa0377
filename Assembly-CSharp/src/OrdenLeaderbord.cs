/*
 * Loads a guild leaderboard and exposes it for data binding: the player's own guild summary goes
 * in Name, Xp, Icon, JoinStatus and Number, and the ranked list goes in Result. Load decides
 * whether to fetch. LoadLeaderboard clears the list, fills the own-guild fields from the guild
 * service and requests the top list. The response callback then fills Result, finds the player's
 * rank and stamps lastLoadedTime. LoadingVisible is raised while the request is pending and
 * lowered when any response arrives, and the attribute's error flag makes every reference to this
 * type a compile error.
 */
using UnityEngine;

[System.Obsolete("This class is obsolete. Use new logic as in LeagueContext.", true)]
public class OrdenLeaderbord : EZData.Context
{
    private readonly UnityClient.INetworkManager _networkManager;

    public OrdenLeaderbord(UnityClient.INetworkManager networkManager)
    {
        this._networkManager = networkManager;
    }

    [Ninject.Inject] public QuaneRel.Context.Menu.Orden.OrdenContext ordenContext { get; set; }


    /// <summary>
    /// Time.time in seconds at the last successful load; a failed response leaves it unchanged.
    /// </summary>
    private float lastLoadedTime;

    /// <summary>
    /// Seconds a non-empty list is kept before Load fetches it again.
    /// </summary>
    private const float TIME_TO_RELOAD = 120f;

    private readonly EZData.Property<string> _privateNumberProperty = new EZData.Property<string>();

    private readonly EZData.Property<string> _privateNameProperty = new EZData.Property<string>();

    private readonly EZData.Property<string> _privateIconProperty = new EZData.Property<string>();

    private readonly EZData.Property<int> _privateXpProperty = new EZData.Property<int>();

    private readonly EZData.Property<string> _privateJoinStatusProperty = new EZData.Property<string>();

    private readonly EZData.Collection<OrdenInfoContext> _privateResult = new EZData.Collection<OrdenInfoContext>();

    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();

    private readonly EZData.Property<bool> _privateLoadingVisibleProperty = new EZData.Property<bool>();

    public void Load()
    {
        // An empty list always triggers a fetch, so a failed or still pending load is requested
        // again on the next call; a filled list is fetched again only when stale, e.g. loaded at
        // 100 s, fetched again after 220 s.
        if (Result.Count > 0)
        {
            if (lastLoadedTime + TIME_TO_RELOAD < Time.time)
            {
                LoadLeaderboard();
            }
        }
        else
        {
            LoadLeaderboard();
        }
    }

    private void LoadLeaderboard()
    {
        Result.Clear();
        LoadingVisible = true;

        if (_networkManager.Client.MasterService.GuildService.InGuild)
        {
            Name = _networkManager.Client.MasterService.GuildService.Guild.Name;
            Xp = _networkManager.Client.MasterService.GuildService.Guild.XpSum;
            Icon = _networkManager.Client.MasterService.GuildService.Guild.Flag;
            JoinStatus = _networkManager.Client.MasterService.GuildService.Guild.Status.ToString();
            // The "-" value marks a player in a guild whose rank is not yet known; the response
            // replaces it with the position or "100+".
            Number = "-";
        }
        else
        {
            Number = "not in guild";
        }

        // Each call adds a fresh handler to a new request; the handler runs when the response
        // arrives, not before this method returns.
        _networkManager.Client.MasterService.GuildService.GetGuildsTop().OnReceived += delegate(
            QuaneRel.IOperationResult<QuaneRel.Db.Model.Entities.Guild.PublishedInfo[]> res)
        {
            LoadingVisible = false;
            if (res.HasResult)
            {
                var i = 0;
                foreach (var guild in res.Result)
                {
                    // Ranks are 1-based in list order, so the first entry gets 1.
                    i++;
                    Result.Add(new OrdenInfoContext(_networkManager, guild, i, ordenContext, true));
                    if (guild.Id == _networkManager.Client.MasterService.GuildService.Guild.Id)
                    {
                        Number = i.ToString();
                    }
                }

                // Only the "-" placeholder is replaced; the "not in guild" text stays as it is.
                if (Number.Equals("-"))
                {
                    Number = "100+";
                }

                lastLoadedTime = Time.time;
            }
            else
            {
                Debug.LogError("no result from server in OrdenLeaderboardContext");
            }
        };
    }

    public EZData.Property<string> NumberProperty => _privateNumberProperty;

    public string Number
    {
        get { return NumberProperty.GetValue(); }
        set { NumberProperty.SetValue(value, false); }
    }

    public EZData.Property<string> NameProperty => _privateNameProperty;

    public string Name
    {
        get { return NameProperty.GetValue(); }
        set { NameProperty.SetValue(value, false); }
    }

    public EZData.Property<string> IconProperty => _privateIconProperty;

    public string Icon
    {
        get { return IconProperty.GetValue(); }
        set { IconProperty.SetValue(value, false); }
    }

    public EZData.Property<int> XpProperty => _privateXpProperty;

    public int Xp
    {
        get { return XpProperty.GetValue(); }
        set { XpProperty.SetValue(value, false); }
    }

    public EZData.Property<string> JoinStatusProperty => _privateJoinStatusProperty;

    public string JoinStatus
    {
        get { return JoinStatusProperty.GetValue(); }
        set { JoinStatusProperty.SetValue(value, false); }
    }

    public EZData.Collection<OrdenInfoContext> Result => _privateResult;

    public EZData.Property<bool> VisibleProperty => _privateVisibleProperty;

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> LoadingVisibleProperty => _privateLoadingVisibleProperty;

    public bool LoadingVisible
    {
        get { return LoadingVisibleProperty.GetValue(); }
        set { LoadingVisibleProperty.SetValue(value, false); }
    }
}
