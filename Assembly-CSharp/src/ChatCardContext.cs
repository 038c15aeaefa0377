/*
 * Serves as the common base for chat card view models. It holds the user or guild a card is about,
 * the network client and the owning chat context, and exposes each visual part of a card as an
 * EZData bindable property. A subclass constructor fills the text, colours and visibility flags
 * while the card is still hidden, and TryPost later makes it visible once it is bound to a game
 * object. ReloadUser and ReloadGuild copy fresh names from the chat context's names holder, while
 * ShowUserInfo and ShowGuildInfo fetch the full record from the server. All four then call the
 * SetUserInfo or SetGuildInfo hook so subclasses redraw, and the Show methods go on to open the
 * matching profile window.
 */
using EZData;
using QuaneRel;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using QuaneRel.Utils;
using SlimMath;
using UnityClient;
using UnityClient.UI;
using UnityEngine;
using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

public abstract class ChatCardContext : Context
{
    /// <summary>
    /// Subclasses set user, guild or neither. Methods below test Id &gt; 0 to decide which one to
    /// act on.
    /// </summary>
    protected UserPublishedInfo user;
    protected GuildPublishedInfo guild;

    /// <summary>
    /// Taken from the NetworkManager singleton at construction. Every server request made by the
    /// cards goes through this client.
    /// </summary>
    protected INetworkManager _networkManager;
    protected IWindowsHandler _windowsHandler;
    protected ChatContext _chatContext;

    /// <summary>
    /// The card starts hidden. A subclass sets its visibility flags and text, and the card becomes
    /// Visible only through TryPost.
    /// </summary>
    protected ChatCardContext(ChatContext chatContext, bool alreadyRead = false)
    {
        _chatContext = chatContext;
        _networkManager = NetworkManager.Instance;
        // The null-conditional read lets construction go ahead with a null chat context, leaving
        // _windowsHandler null in that case.
        _windowsHandler = chatContext?.WindowsHandler;
        AlreadyRead = alreadyRead;
        Visible = false;
    }

    public UserPublishedInfo User
    {
        get { return user; }
    }

    public GuildPublishedInfo Guild
    {
        get { return guild; }
    }

    public bool AlreadyRead
    {
        get;
        protected set;
    }

    /// <summary>
    /// Shows the card only once a game object is bound to this context; otherwise it returns false
    /// and leaves Visible unchanged. Subclasses put their own readiness check in front of this
    /// call.
    /// </summary>
    public virtual bool TryPost()
    {
        if (BindedGameObject != null)
        {
            Visible = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refreshes only the name and badge fields of the cached guild from the names holder, then
    /// calls SetGuildInfo so the subclass can redraw. Nothing happens when the guild Id is not
    /// positive.
    /// </summary>
    public virtual void ReloadGuild()
    {
        if (guild.Id > 0)
        {
            _chatContext.NamesHolder.GetGuild(guild.Id, (res) =>
            {
                guild.Name = res.Name;
                guild.GuildBadgePresetInfoId = res.BadgePresetId;
                guild.BadgeCustomData = res.BadgeCustomData;
                SetGuildInfo();
            });
        }
    }

    public virtual void ReloadUser()
    {
        if (user.Id > 0)
        {
            // The callback copies nickname, country and Facebook id into the cached user.
            // SetUserInfo then lets a subclass rebuild its text and avatar from those fields.
            _chatContext.NamesHolder.GetUser(user.Id, (res) =>
            {
                user.Nickname = res.Nickname;
                user.Country = res.Country;
                user.FacebookId = res.FacebookId;
                SetUserInfo();
            });
        }
    }

    /// <summary>
    /// Fetches the full guild record from the server. On a valid reply it replaces the cached
    /// guild, redraws the card through SetGuildInfo, and then pushes the guild to the window event
    /// that opens its profile. Replies that have no result or an invalid result are only logged.
    /// </summary>
    protected void ShowGuildInfo()
    {
        _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(guild.Id).OnReceived += (res) =>
        {
            if (res.HasResult && res.Result.IsValid)
            {
                // The guild is replaced before SetGuildInfo runs, so the redraw and the profile
                // window both see the fetched data.
                guild = res.Result;
                SetGuildInfo();
                _chatContext.WindowEventManager.OpenActualOrdenProfileQuery.OnNext(guild);
            }
            else
            {
                SimpleLogger.Logger.Log<ChatCardContext>(SimpleLogger.Logger.Level.Error, $"cannot retrieve guild info {guild.Id} (E4401)");
            }
        };
    }

    /// <summary>
    /// Mirrors ShowGuildInfo for the user. It fetches the user, replaces the cached record on a
    /// valid reply, calls SetUserInfo, then opens the user profile window.
    /// </summary>
    protected void ShowUserInfo()
    {
        _networkManager.Client.MasterService.GetUser(user.Id).OnReceived += (res) =>
        {
            if (res.HasResult && res.Result.IsValid)
            {
                user = res.Result;
                SetUserInfo();
                _chatContext.WindowEventManager.OpenActualUserProfileQuery.OnNext(user);
            }
            else
            {
                SimpleLogger.Logger.Log<ChatCardContext>(SimpleLogger.Logger.Level.Error, $"cannot retrieve user info {user.Id} (E4402)");
            }
        };
    }

    /// <summary>
    /// Hook called after guild data changes. The base only logs, and subclasses override it to
    /// rebuild their message.
    /// </summary>
    protected virtual void SetGuildInfo()
    {
        SimpleLogger.Logger.Log("ChatCard.SetGuildInfo");
    }

    protected virtual void SetUserInfo()
    {
        SimpleLogger.Logger.Log("ChatCard.SetUserInfo");
    }
    
    /// <summary>
    /// Normalises a country code for the flag: the code must be exactly two characters and must not
    /// be "xx" in any letter case, otherwise the result is an empty string. For example, "DE" gives
    /// "de", while "XX", "DEU" and null all give "".
    /// </summary>
    protected string ResolveFlag(string flag)
    {
        return (flag == null || flag.Length != 2 || flag.ToLower().Equals("xx")) ? string.Empty : flag.ToLower();
    }

    /// <summary>
    /// Each bindable value below follows one pattern. A private EZData Property holds the value, a
    /// public accessor exposes that Property for binding, and a plain property reads and writes
    /// through it, so views bound to the Property see each change.
    /// </summary>
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// The card-kind flags select which layout is shown. Subclasses turn on the one they use, for
    /// example UsualCardVisible for admin requests and invites, and OwnCardVisible for the player's
    /// own membership request.
    /// </summary>
    private readonly Property<bool> _privateUsualCardVisibleProperty = new Property<bool>();
    public Property<bool> UsualCardVisibleProperty { get { return _privateUsualCardVisibleProperty; } }
    
    public bool UsualCardVisible
    {
        get { return UsualCardVisibleProperty.GetValue(); }
        set { UsualCardVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateOwnCardVisibleProperty = new Property<bool>();
    public Property<bool> OwnCardVisibleProperty { get { return _privateOwnCardVisibleProperty; } }
    
    public bool OwnCardVisible
    {
        get { return OwnCardVisibleProperty.GetValue(); }
        set { OwnCardVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateSkirmishCardVisibleProperty = new Property<bool>();
    public Property<bool> SkirmishCardVisibleProperty { get { return _privateSkirmishCardVisibleProperty; } }
    
    public bool SkirmishCardVisible
    {
        get { return SkirmishCardVisibleProperty.GetValue(); }
        set { SkirmishCardVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateNameVisibleProperty = new Property<bool>();
    public Property<bool> NameVisibleProperty { get { return _privateNameVisibleProperty; } }
    
    public bool NameVisible
    {
        get { return NameVisibleProperty.GetValue(); }
        set { NameVisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// Turned on by every subclass here, since each card presents its content through
    /// SystemMessage.
    /// </summary>
    private readonly Property<bool> _privateSystemMessageVisibleProperty = new Property<bool>();
    public Property<bool> SystemMessageVisibleProperty { get { return _privateSystemMessageVisibleProperty; } }
    
    public bool SystemMessageVisible
    {
        get { return SystemMessageVisibleProperty.GetValue(); }
        set { SystemMessageVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateChatMessageVisibleProperty = new Property<bool>();
    public Property<bool> ChatMessageVisibleProperty { get { return _privateChatMessageVisibleProperty; } }
    
    public bool ChatMessageVisible
    {
        get { return ChatMessageVisibleProperty.GetValue(); }
        set { ChatMessageVisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// Set only for guild notes, which show the guild badge in place of a photo or flag.
    /// </summary>
    private readonly Property<bool> _privateOrdenBadgeVisibleProperty = new Property<bool>();
    public Property<bool> OrdenBadgeVisibleProperty { get { return _privateOrdenBadgeVisibleProperty; } }
    
    public bool OrdenBadgeVisible
    {
        get { return OrdenBadgeVisibleProperty.GetValue(); }
        set { OrdenBadgeVisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// Holds the badge view model as a nested variable context rather than a Property. It starts as
    /// null until a subclass assigns a badge through OrdenBadge.
    /// </summary>
    public readonly VariableContext<CustomBadgeContext> OrdenBadgeEzVariableContext = new VariableContext<CustomBadgeContext>(null);
    private readonly Property<bool> _privateUserFlagVisibleProperty = new Property<bool>();
    public Property<bool> UserFlagVisibleProperty { get { return _privateUserFlagVisibleProperty; } }
    
    /// <summary>
    /// The subclass avatar callbacks set UserFlagVisible and FBIconVisible to opposite values.
    /// </summary>
    public bool UserFlagVisible
    {
        get { return UserFlagVisibleProperty.GetValue(); }
        set { UserFlagVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateFBIconVisibleProperty = new Property<bool>();
    public Property<bool> FBIconVisibleProperty { get { return _privateFBIconVisibleProperty; } }
    
    public bool FBIconVisible
    {
        get { return FBIconVisibleProperty.GetValue(); }
        set { FBIconVisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// Subclasses set the text, colour and visibility of each button together. The right button is
    /// tinted Pink and the left one Grey.
    /// </summary>
    private readonly Property<bool> _privateRightBtnVisibleProperty = new Property<bool>();
    public Property<bool> RightBtnVisibleProperty { get { return _privateRightBtnVisibleProperty; } }
    
    public bool RightBtnVisible
    {
        get { return RightBtnVisibleProperty.GetValue(); }
        set { RightBtnVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateLeftBtnVisibleProperty = new Property<bool>();
    public Property<bool> LeftBtnVisibleProperty { get { return _privateLeftBtnVisibleProperty; } }
    
    public bool LeftBtnVisible
    {
        get { return LeftBtnVisibleProperty.GetValue(); }
        set { LeftBtnVisibleProperty.SetValue(value); }
    }

    private readonly Property<string> _privateNameProperty = new Property<string>();
    public Property<string> NameProperty { get { return _privateNameProperty; } }
    
    public string Name
    {
        get { return NameProperty.GetValue(); }
        set { NameProperty.SetValue(value); }
    }

    /// <summary>
    /// Holds markup built from DialogPopup colour tags around localised strings and user or guild
    /// names. Each subclass composes it in its constructor and again in its refresh hooks.
    /// </summary>
    private readonly Property<string> _privateSystemMessageProperty = new Property<string>();
    public Property<string> SystemMessageProperty { get { return _privateSystemMessageProperty; } }
    
    public string SystemMessage
    {
        get { return SystemMessageProperty.GetValue(); }
        set { SystemMessageProperty.SetValue(value); }
    }

    private readonly Property<string> _privateChatMessageProperty = new Property<string>();
    public Property<string> ChatMessageProperty { get { return _privateChatMessageProperty; } }
    
    public string ChatMessage
    {
        get { return ChatMessageProperty.GetValue(); }
        set { ChatMessageProperty.SetValue(value); }
    }

    private readonly Property<Color> _privateChatMessageColorProperty = new Property<Color>();
    public Property<Color> ChatMessageColorProperty { get { return _privateChatMessageColorProperty; } }
    
    public Color ChatMessageColor
    {
        get { return ChatMessageColorProperty.GetValue(); }
        set { ChatMessageColorProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
    public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }
    
    public bool Selected
    {
        get { return SelectedProperty.GetValue(); }
        set { SelectedProperty.SetValue(value); }
    }

    /// <summary>
    /// Reads and writes through the variable context, so bindings on OrdenBadgeEzVariableContext
    /// follow a replaced badge.
    /// </summary>
    public CustomBadgeContext OrdenBadge
    {
        get { return OrdenBadgeEzVariableContext.Value; }
        set { OrdenBadgeEzVariableContext.Value = value; }
    }

    /// <summary>
    /// Holds either a lowercase two-letter code produced by ResolveFlag or a code assigned directly
    /// by a subclass.
    /// </summary>
    private readonly Property<string> _privateUserFlagProperty = new Property<string>();
    public Property<string> UserFlagProperty { get { return _privateUserFlagProperty; } }
    
    public string UserFlag
    {
        get { return UserFlagProperty.GetValue(); }
        set { UserFlagProperty.SetValue(value); }
    }

    /// <summary>
    /// Holds the texture delivered by the Facebook photo lookup. It is shown only while
    /// FBIconVisible is true.
    /// </summary>
    private readonly Property<Texture2D> _privateFBIconProperty = new Property<Texture2D>();
    public Property<Texture2D> FBIconProperty { get { return _privateFBIconProperty; } }
    
    public Texture2D FBIcon
    {
        get { return FBIconProperty.GetValue(); }
        set { FBIconProperty.SetValue(value); }
    }

    private readonly Property<string> _privateRightBtnTextProperty = new Property<string>();
    public Property<string> RightBtnTextProperty { get { return _privateRightBtnTextProperty; } }
    
    public string RightBtnText
    {
        get { return RightBtnTextProperty.GetValue(); }
        set { RightBtnTextProperty.SetValue(value); }
    }

    private readonly Property<string> _privateLeftBtnTextProperty = new Property<string>();
    public Property<string> LeftBtnTextProperty { get { return _privateLeftBtnTextProperty; } }
    
    public string LeftBtnText
    {
        get { return LeftBtnTextProperty.GetValue(); }
        set { LeftBtnTextProperty.SetValue(value); }
    }

    private readonly Property<Color> _privateRightBtnColorProperty = new Property<Color>();
    public Property<Color> RightBtnColorProperty { get { return _privateRightBtnColorProperty; } }
    
    public Color RightBtnColor
    {
        get { return RightBtnColorProperty.GetValue(); }
        set { RightBtnColorProperty.SetValue(value); }
    }

    private readonly Property<Color> _privateLeftBtnColorProperty = new Property<Color>();
    public Property<Color> LeftBtnColorProperty { get { return _privateLeftBtnColorProperty; } }
    
    public Color LeftBtnColor
    {
        get { return LeftBtnColorProperty.GetValue(); }
        set { LeftBtnColorProperty.SetValue(value); }
    }

    private readonly Property<string> _privateRightNameProperty = new Property<string>();
    public Property<string> RightNameProperty { get { return _privateRightNameProperty; } }
    
    public string RightName
    {
        get { return RightNameProperty.GetValue(); }
        set { RightNameProperty.SetValue(value); }
    }

    private readonly Property<string> _privateLeftNameProperty = new Property<string>();
    public Property<string> LeftNameProperty { get { return _privateLeftNameProperty; } }
    
    public string LeftName
    {
        get { return LeftNameProperty.GetValue(); }
        set { LeftNameProperty.SetValue(value); }
    }

    private readonly Property<string> _privateRightStatusProperty = new Property<string>();
    public Property<string> RightStatusProperty { get { return _privateRightStatusProperty; } }
    
    public string RightStatus
    {
        get { return RightStatusProperty.GetValue(); }
        set { RightStatusProperty.SetValue(value); }
    }

    private readonly Property<string> _privateLeftStatusProperty = new Property<string>();
    public Property<string> LeftStatusProperty { get { return _privateLeftStatusProperty; } }
    
    public string LeftStatus
    {
        get { return LeftStatusProperty.GetValue(); }
        set { LeftStatusProperty.SetValue(value); }
    }

    private readonly Property<Color> _privateRightStatusColorProperty = new Property<Color>();
    public Property<Color> RightStatusColorProperty { get { return _privateRightStatusColorProperty; } }
    
    public Color RightStatusColor
    {
        get { return RightStatusColorProperty.GetValue(); }
        set { RightStatusColorProperty.SetValue(value); }
    }

    private readonly Property<Color> _privateLeftStatusColorProperty = new Property<Color>();
    public Property<Color> LeftStatusColorProperty { get { return _privateLeftStatusColorProperty; } }
    
    public Color LeftStatusColor
    {
        get { return LeftStatusColorProperty.GetValue(); }
        set { LeftStatusColorProperty.SetValue(value); }
    }

    private readonly Property<int> _privateLeftScoreProperty = new Property<int>();
    public Property<int> LeftScoreProperty { get { return _privateLeftScoreProperty; } }
    
    public int LeftScore
    {
        get { return LeftScoreProperty.GetValue(); }
        set { LeftScoreProperty.SetValue(value); }
    }

    private readonly Property<int> _privateRightScoreProperty = new Property<int>();
    public Property<int> RightScoreProperty { get { return _privateRightScoreProperty; } }
    
    public int RightScore
    {
        get { return RightScoreProperty.GetValue(); }
        set { RightScoreProperty.SetValue(value); }
    }

    private readonly Property<string> _privateDateProperty = new Property<string>();
    public Property<string> DateProperty { get { return _privateDateProperty; } }
    
    public string Date
    {
        get { return DateProperty.GetValue(); }
        set { DateProperty.SetValue(value); }
    }

    /// <summary>
    /// Shared RGBA colours with channels from 0 to 1, used by subclasses to tint buttons. Because
    /// they are static, one instance of each serves all cards.
    /// </summary>
    protected static Color Green = new Color(0, 1, 0, 1);
    protected static Color Red = new Color(1, 0, 0, 1);
    protected static Color Yellow = new Color(0.8f, 0.8f, 0f, 1);
    protected static Color Grey = new Color(0.6f, 0.6f, 0.6f, 1f);
    protected static Color Pink = new Color(0.8f, 0.2f, 0.9f, 1f);

}
