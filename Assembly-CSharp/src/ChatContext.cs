/*
 * Holds the chat window's state as bindable properties and collections, and wires four chat
 * handlers to it. The constructor watches each card collection, so an added card is queued in
 * _pending, and for global messages, clan messages and clan notes the first card is removed once
 * the list exceeds MessageChatHandler.MaxMessages. Configure must run before the window works: it
 * hands this context to the handlers, subscribes to clan invite events and starts a per-frame
 * update that posts ready cards and refreshes names. Dispose undoes what Configure set up, but
 * only if Configure ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EZData;
using Ninject;
using QuaneRel.Socials;
using UniRx;
using UnityClient;
using UnityClient.UI;
using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;

/// <summary>
/// The chat window: global and clan tabs, clan notes, invites and admin requests, and the support
/// inbox. Cards added to any list are posted (made visible) once they are ready, the oldest
/// messages beyond MessageChatHandler.MaxMessages are dropped, and names on the cards are
/// refreshed while the window is open.
/// </summary>
public class ChatContext : Context, IDisposable
{
    private readonly INetworkManager _networkManager;
    private readonly FacebookService _facebookService;
    private readonly MessageChatHandler _messageHandler;
    private readonly AbuseChatHandler _abuseHandler;
    private readonly OrdenAdminChatHandler _adminHandler;
    private readonly FacebookChatHandler _facebookHandler;
    /// <summary>
    /// Cards added to a collection but not yet posted; UpdateCards drops them as TryPost succeeds,
    /// and DropRemovedCards drops those no longer in any collection.
    /// </summary>
    private readonly List<ChatCardContext> _pending = new List<ChatCardContext>();
    /// <summary>
    /// Empty until Configure, so Dispose without Configure has no update to stop.
    /// </summary>
    private IDisposable _updateDisposable = Disposable.Empty;
    /// <summary>
    /// Guards Configure against a second run, which would hook the handlers and events twice, and
    /// tells Dispose whether there is anything to unhook.
    /// </summary>
    private bool _configured;

    public ChatContext(INetworkManager networkManager, FacebookService facebookService, ChatNamesHolder namesHolder,
        MessageChatHandler messageHandler, AbuseChatHandler abuseHandler, OrdenAdminChatHandler adminHandler,
        FacebookChatHandler facebookHandler)
    {
        _networkManager = networkManager;
        _facebookService = facebookService;
        NamesHolder = namesHolder;
        _messageHandler = messageHandler;
        _abuseHandler = abuseHandler;
        _adminHandler = adminHandler;
        _facebookHandler = facebookHandler;

        // Watched before anything can be added, so every card passes through _pending; true limits
        // the list to MaxMessages cards.
        Watch(GlobalMessages, true);
        Watch(OrdenMessages, true);
        Watch(OrdenNotes, true);
        Watch(OrdenInvites, false);
        Watch(OrdenAdminRequests, false);
        Watch(InboxLog, false);

        // The window opens on the global tab; input and scroll areas are set in Configure.
        GlobalChatVisible = true;
    }

    [Inject]
    public IWindowsHandler WindowsHandler { get; set; }

    [Inject]
    public WindowEventManager WindowEventManager { get; set; }

    public ChatNamesHolder NamesHolder { get; private set; }

    public readonly Collection<ChatMessageContext> GlobalMessages = new Collection<ChatMessageContext>();
    public readonly Collection<ChatMessageContext> OrdenMessages = new Collection<ChatMessageContext>();
    public readonly Collection<OrdenNoteContext> OrdenNotes = new Collection<OrdenNoteContext>();
    public readonly Collection<OrdenInviteContext> OrdenInvites = new Collection<OrdenInviteContext>();
    public readonly Collection<AdminRequestContext> OrdenAdminRequests = new Collection<AdminRequestContext>();
    public readonly Collection<ChatMessageContext> InboxLog = new Collection<ChatMessageContext>();

    /// <summary>
    /// Runs once: hooks the chat handlers and the clan invite events, lists the invites the player
    /// already has and starts posting cards.
    /// </summary>
    public void Configure()
    {
        if (_configured)
        {
            return;
        }
        _configured = true;

        _messageHandler.Configure(this);
        _abuseHandler.Configure(this);
        _adminHandler.Configure(this);
        _facebookHandler.Configure(this, _facebookService);
        // Terms accepted earlier without Facebook stay accepted.
        Accepted = Accepted || UnityEngine.PlayerPrefs.GetInt("fb_ea_terms_accepted", 0) == 1;

        var guildService = _networkManager.Client.MasterService.GuildService;
        // Invites the player already had are listed before subscribing; OnInviteReceived skips
        // clan ids already listed, so an invite also raised by the event is not doubled.
        foreach (var guild in guildService.GuildInvites)
        {
            OnInviteReceived(guild);
        }
        guildService.OnInviteReceived += OnInviteReceived;
        guildService.OnInviteCancelled += OnInviteCancelled;

        // The input shows on the global tab, and on the clan tab only for clan members.
        InputVisible = !OrdenChatVisible || guildService.InGuild;
        SwitchScrollArea();
        VisibleProperty.OnChange += VisibleProperty_OnChange;
        // UpdateCards runs every frame from here until Dispose.
        _updateDisposable = Observable.EveryUpdate().Subscribe(_ => UpdateCards());
    }

    public void ShowGlobalChat()
    {
        // Switching tabs halts any abuse report in progress.
        _abuseHandler.HaltAbuseReport();
        OrdenChatVisible = false;
        GlobalChatVisible = true;
        InputVisible = true;
        SwitchScrollArea();
    }

    public void ShowOrdenChat()
    {
        _abuseHandler.HaltAbuseReport();
        GlobalChatVisible = false;
        OrdenChatVisible = true;
        // A player outside a clan sees the clan tab without input.
        InputVisible = _networkManager.Client.MasterService.GuildService.InGuild;
        SwitchScrollArea();
    }

    public void SendMessage()
    {
        _messageHandler.SendMessage();
    }

    public void AcceptTerms()
    {
        _facebookHandler.AcceptTerms();
    }

    public void Report()
    {
        _abuseHandler.ShowAbusePopup();
    }

    /// <summary>
    /// Shows the message area of the open tab; the clan tab's area is shown only to clan members.
    /// </summary>
    public void SwitchScrollArea()
    {
        GlobalScrollVisible = GlobalChatVisible;
        OrdenScrollVisible = OrdenChatVisible && _networkManager.Client.MasterService.GuildService.InGuild;
    }

    /// <summary>
    /// Empties the clan tab: messages, notes and invites of the previous clan.
    /// </summary>
    public void ClearOrdenChat()
    {
        OrdenMessages.Clear();
        OrdenNotes.Clear();
        OrdenInvites.Clear();
    }

    private void VisibleProperty_OnChange()
    {
        // Opening the window marks support messages as viewed on the server; closing it halts an
        // abuse report instead.
        if (Visible)
        {
            _messageHandler.SetSupportMessagesToViewedOnServer();
        }
        else
        {
            _abuseHandler.HaltAbuseReport();
        }
    }

    private void OnInviteReceived(GuildPublishedInfo guild)
    {
        // Clan ids keep invites unique: a second invite from the same clan is ignored.
        if (OrdenInvites.Items.All(invite => invite.Guild.Id != guild.Id))
        {
            OrdenInvites.Add(new OrdenInviteContext(guild, this));
        }
    }

    private void OnInviteCancelled(GuildPublishedInfo guild)
    {
        OrdenInvites.Remove(OrdenInvites.Items.FirstOrDefault(invite => invite.Guild.Id == guild.Id));
    }

    /// <summary>
    /// Every card added to the list waits in _pending until it can be posted; message lists keep
    /// at most MessageChatHandler.MaxMessages cards, dropping the oldest.
    /// </summary>
    private void Watch<T>(Collection<T> collection, bool limited) where T : ChatCardContext
    {
        collection.OnItemInsert += (position, item) =>
        {
            // The cast holds because T is constrained to ChatCardContext.
            _pending.Add((ChatCardContext)item);
            if (limited && collection.Count > MessageChatHandler.MaxMessages)
            {
                // Removing the first card raises OnItemRemove, so DropRemovedCards also takes it
                // out of _pending if it was never posted. With MaxMessages at 50, the 51st insert
                // removes the first card and leaves 50.
                collection.Remove(0);
            }
        };
        // The removed index is ignored; pending cards are instead checked against all collections.
        collection.OnItemRemove += position => DropRemovedCards();
        collection.OnItemsClear += DropRemovedCards;
    }

    private void DropRemovedCards()
    {
        // A set of the cards still held in any collection makes each membership check a lookup
        // rather than a scan.
        var cards = new HashSet<ChatCardContext>(AllCards());
        _pending.RemoveAll(card => !cards.Contains(card));
    }

    private IEnumerable<ChatCardContext> AllCards()
    {
        return GlobalMessages.Items.Cast<ChatCardContext>()
            .Concat(OrdenMessages.Items.Cast<ChatCardContext>())
            .Concat(OrdenNotes.Items.Cast<ChatCardContext>())
            .Concat(OrdenInvites.Items.Cast<ChatCardContext>())
            .Concat(OrdenAdminRequests.Items.Cast<ChatCardContext>())
            .Concat(InboxLog.Items.Cast<ChatCardContext>());
    }

    /// <summary>
    /// Posts the cards that are ready, and while the window is open refreshes the names on all
    /// cards once a names update is due.
    /// </summary>
    private void UpdateCards()
    {
        // A card whose TryPost returns false stays queued and is tried again on the next frame.
        _pending.RemoveAll(card => card.TryPost());

        // Names are refreshed only while the window is visible and NamesHolder reports an update
        // is due.
        if (Visible && NamesHolder.IsUpdateNeeded())
        {
            NamesHolder.SetUpdatedForNow();
            // ToList gathers the cards of every collection into one list before any card is
            // reloaded.
            foreach (var card in AllCards().ToList())
            {
                card.ReloadUser();
                card.ReloadGuild();
            }
        }
    }

    public void Dispose()
    {
        // The update and the visibility handler are removed whether or not Configure ran; removing
        // a handler that was never added has no effect.
        _updateDisposable.Dispose();
        VisibleProperty.OnChange -= VisibleProperty_OnChange;
        // Guild events and handlers are hooked only by Configure, so they are released only then.
        if (_configured)
        {
            _networkManager.Client.MasterService.GuildService.OnInviteReceived -= OnInviteReceived;
            _networkManager.Client.MasterService.GuildService.OnInviteCancelled -= OnInviteCancelled;
            _messageHandler.Destroy();
            _abuseHandler.Destroy();
            _adminHandler.Destroy();
            _facebookHandler.Destroy();
        }
    }

    #region Properties

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateGlobalChatVisibleProperty = new Property<bool>();
    public Property<bool> GlobalChatVisibleProperty { get { return _privateGlobalChatVisibleProperty; } }
    public bool GlobalChatVisible
    {
        get { return GlobalChatVisibleProperty.GetValue(); }
        set { GlobalChatVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateOrdenChatVisibleProperty = new Property<bool>();
    public Property<bool> OrdenChatVisibleProperty { get { return _privateOrdenChatVisibleProperty; } }
    public bool OrdenChatVisible
    {
        get { return OrdenChatVisibleProperty.GetValue(); }
        set { OrdenChatVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateGlobalScrollVisibleProperty = new Property<bool>();
    public Property<bool> GlobalScrollVisibleProperty { get { return _privateGlobalScrollVisibleProperty; } }
    public bool GlobalScrollVisible
    {
        get { return GlobalScrollVisibleProperty.GetValue(); }
        set { GlobalScrollVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateOrdenScrollVisibleProperty = new Property<bool>();
    public Property<bool> OrdenScrollVisibleProperty { get { return _privateOrdenScrollVisibleProperty; } }
    public bool OrdenScrollVisible
    {
        get { return OrdenScrollVisibleProperty.GetValue(); }
        set { OrdenScrollVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateInputVisibleProperty = new Property<bool>();
    public Property<bool> InputVisibleProperty { get { return _privateInputVisibleProperty; } }
    public bool InputVisible
    {
        get { return InputVisibleProperty.GetValue(); }
        set { InputVisibleProperty.SetValue(value); }
    }

    private readonly Property<string> _privateMessageProperty = new Property<string>();
    public Property<string> MessageProperty { get { return _privateMessageProperty; } }
    public string Message
    {
        get { return MessageProperty.GetValue(); }
        set { MessageProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateAcceptedProperty = new Property<bool>();
    public Property<bool> AcceptedProperty { get { return _privateAcceptedProperty; } }
    public bool Accepted
    {
        get { return AcceptedProperty.GetValue(); }
        set { AcceptedProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateCanReportProperty = new Property<bool>();
    public Property<bool> CanReportProperty { get { return _privateCanReportProperty; } }
    public bool CanReport
    {
        get { return CanReportProperty.GetValue(); }
        set { CanReportProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateFBLoggedInProperty = new Property<bool>();
    public Property<bool> FBLoggedInProperty { get { return _privateFBLoggedInProperty; } }
    public bool FBLoggedIn
    {
        get { return FBLoggedInProperty.GetValue(); }
        set { FBLoggedInProperty.SetValue(value); }
    }

    #endregion
}
