/*
 * Builds one bindable row for a guild list. The constructor copies the guild's name, row number,
 * XP sum and join status into EZData properties and picks an icon. OpenDetails shows that guild's
 * profile through the owning OrdenContext; when asked to load, it first fetches fresh guild info
 * by name and shows the leaderboard's loading indicator around the request. The class is marked
 * Obsolete with error set, so any use of it fails to compile.
 */
using EZData;
using static QuaneRel.Db.Model.Entities.Guild;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;
using SimpleLogger;
using UnityClient;
using UnityEngine;
using Logger = SimpleLogger.Logger;
using Context = EZData.Context;

[System.Obsolete("This class is obsolete. Use ClanCellData and ClanCellContext instead.", true)]
public class OrdenInfoContext : Context
{
    private readonly QuaneRel.Db.Model.Entities.Guild.PublishedInfo _guild;
    private readonly bool _needToLoadGuilInfo;
    private readonly INetworkManager _networkManager;

    /// <summary>
    /// number is the row's displayed position, stored as text. needToLoadGuilInfo decides whether
    /// OpenDetails fetches the guild again or uses the one passed in.
    /// </summary>
    public OrdenInfoContext(INetworkManager networkManager, QuaneRel.Db.Model.Entities.Guild.PublishedInfo guild, int number, QuaneRel.Context.Menu.Orden.OrdenContext ordenContext, bool needToLoadGuilInfo = false)
    {
        _networkManager = networkManager;
        _guild = guild;
        Name = _guild.Name;
        Number = number.ToString();
        Xp = _guild.XpSum;
        JoinStatus = _guild.Status.ToString();
        _ordenContext = ordenContext;
        // A flag other than the literal "flag" is used as the icon. Otherwise a random blazon is
        // picked; Unity's int Random.Range excludes its upper bound, so this gives orden_blazon_1
        // to orden_blazon_19.
        Icon = !_guild.Flag.Equals("flag") ? _guild.Flag : "orden_blazon_" + Random.Range(1, 20);
        _needToLoadGuilInfo = needToLoadGuilInfo;
    }

    private QuaneRel.Context.Menu.Orden.OrdenContext _ordenContext { get; set; }

    public void LateInitHandler()
    {
    }

    /// <summary>
    /// Fills the other-guild profile screen, then switches OrdenContext to it.
    /// </summary>
    private void ShowOrdenInfo(QuaneRel.Db.Model.Entities.Guild.PublishedInfo guild)
    {
        _ordenContext.AnotherOrdenProfile.UpdateInfo(guild);
        _ordenContext.ShowAnyOrdenProfile();
    }

    public void OpenDetails()
    {
        if (!_needToLoadGuilInfo)
        {
            ShowOrdenInfo(_guild);
        }
        else
        {
            // The loading indicator goes on before the request and goes off at the end of the
            // callback, whatever the reply.
            _ordenContext.Leaderbord.LoadingVisible = true;
            // The request is keyed by the displayed Name, not by any id.
            _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(Name).OnReceived +=
                res =>
                {
                    // A reply without a result and a result marked invalid each log their own
                    // error and show nothing.
                    if (res.HasResult)
                    {
                        if (res.Result.IsValid)
                        {
                            ShowOrdenInfo(res.Result);
                        }
                        else
                        {
                            Logger.Log(Logger.Level.Error, $"cannot retrieve guild info {Name}, result is invalid (E4201)");
                        }
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Error, $"cannot retrieve guild info {Name}, no result (E4202)");
                    }

                    _ordenContext.Leaderbord.LoadingVisible = false;
                };
        }
    }

    #region GenCode

    /// <summary>
    /// Each value below is an EZData Property for binding, wrapped by a plain property that writes
    /// with rebroadcast false.
    /// </summary>
    private readonly Property<string> _privateNumberProperty = new Property<string>();

    public Property<string> NumberProperty => _privateNumberProperty;

    public string Number
    {
        get => NumberProperty.GetValue();
        set => NumberProperty.SetValue(value, rebroadcast: false);
    }

    private readonly Property<string> _privateNameProperty = new Property<string>();

    public Property<string> NameProperty => _privateNameProperty;

    public string Name
    {
        get => NameProperty.GetValue();
        set => NameProperty.SetValue(value, rebroadcast: false);
    }

    private readonly Property<string> _privateIconProperty = new Property<string>();

    public Property<string> IconProperty => _privateIconProperty;

    public string Icon
    {
        get => IconProperty.GetValue();
        set => IconProperty.SetValue(value, rebroadcast: false);
    }

    private readonly Property<Texture2D> _privateOrdenIconProperty = new Property<Texture2D>();

    public Property<Texture2D> OrdenIconProperty => _privateOrdenIconProperty;

    public Texture2D OrdenIcon
    {
        get => OrdenIconProperty.GetValue();
        set => OrdenIconProperty.SetValue(value, rebroadcast: false);
    }

    private readonly Property<int> _privateXpProperty = new Property<int>();

    public Property<int> XpProperty => _privateXpProperty;

    public int Xp
    {
        get => XpProperty.GetValue();
        set => XpProperty.SetValue(value, rebroadcast: false);
    }

    private readonly Property<string> _privateJoinStatusProperty = new Property<string>();

    public Property<string> JoinStatusProperty => _privateJoinStatusProperty;

    public string JoinStatus
    {
        get => JoinStatusProperty.GetValue();
        set => JoinStatusProperty.SetValue(value, rebroadcast: false);
    }

    #endregion
}
