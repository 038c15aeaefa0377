/*
 * Lets the player pick one message from the global or orden chat list and report it. Selection
 * events from both lists run MessageClick, which keeps at most one marked message in DirtyMessage,
 * whose setter keeps ChatContext.CanReport in step. ShowAbusePopup fills the injected popup from
 * that message and subscribes OnReportOver, which removes the message once a report is sent.
 * Configure must run before selection, reporting or Destroy.
 */
using EZData;
using QuaneRel;
using QuaneRel.Socials;
using QuaneRel.Shared;
using Ninject;
using UnityClient;
using UnityClient.Unsorted;

public class AbuseChatHandler : IDestoyable
{
    private readonly INetworkManager _networkManager;
    private ChatContext _chatContext;
    /// <summary>
    /// The one message marked for reporting, or null; written through DirtyMessage so CanReport
    /// follows it.
    /// </summary>
    private ChatMessageContext _dirtyMessage;

    [Inject]
    public AbuseReportContext AbusePopup
    {
        get;
        set;
    }

    public AbuseChatHandler(INetworkManager networkManager)
    {
        _networkManager = networkManager;
    }

    public void Configure(ChatContext chatContext)
    {
        _chatContext = chatContext;
        _chatContext.GlobalMessages.OnSelectionChange += MessageClick;
        _chatContext.OrdenMessages.OnSelectionChange += MessageClick;
        _chatContext.CanReport = DirtyMessage != null;
    }

    private void MessageClick()
    {
        var msg = !_chatContext.GlobalChatVisible || _chatContext.GlobalMessages.SelectedIndex < 0 
            ? !_chatContext.OrdenChatVisible || _chatContext.OrdenMessages.SelectedIndex < 0 
                ? null 
                : _chatContext.OrdenMessages.SelectedItem 
            : _chatContext.GlobalMessages.SelectedItem;

        // Own messages and cards without chat text, such as system notices, cannot be reported.
        if (msg == null || msg.OwnCardVisible || !msg.ChatMessageVisible)
        {
            return;
        }

        // Clicking the marked message again unmarks it; clicking another moves the mark, so only
        // one is marked at a time.
        if (DirtyMessage != null && DirtyMessage == msg)
        {
            DirtyMessage.Unmark();
            DirtyMessage = null;
        }
        else
        {
            if (DirtyMessage != null)
            {
                DirtyMessage.Unmark();
            }

            DirtyMessage = msg;
            DirtyMessage.Mark();
        }
    }

    public void HaltAbuseReport()
    {
        if (DirtyMessage != null)
        {
            DirtyMessage.Unmark();
            DirtyMessage = null;
        }

        if (AbusePopup.Visible)
        {
            AbusePopup.ClosePopup();
        }
    }

    private ChatMessageContext DirtyMessage
    {
        get => _dirtyMessage;
        set
        {
            _dirtyMessage = value;
            // The guard lets the property be written while no context is attached.
            if (_chatContext != null)
            {
                _chatContext.CanReport = _dirtyMessage != null;
            }
        }
    }

    public void ShowAbusePopup()
    {
        if (DirtyMessage == null)
        {
            return;
        }

        AbusePopup.Name = DirtyMessage.Name;
        AbusePopup.FBIcon = DirtyMessage.FBIcon;
        AbusePopup.HasFbIcon = DirtyMessage.FBIconVisible;
        AbusePopup.UserFlag = DirtyMessage.UserFlag;
        AbusePopup.UserFlagVisible = DirtyMessage.UserFlagVisible;
        AbusePopup.OrdenBadgeVisible = DirtyMessage.OrdenBadgeVisible;
        
        SimpleLogger.Logger.Log<AbuseChatHandler>("Show abuse popup");
        AbusePopup.OnClose += OnReportOver;
        // The channel comes from which chat is visible when the popup opens: global if visible,
        // otherwise guild-or-friends.
        AbusePopup.ShowForChat(DirtyMessage.User.Id, DirtyMessage.ChatMessage, 
            !_chatContext.GlobalChatVisible ? ChatMessageType.GuildOrFriends : ChatMessageType.Global);
    }

    private void OnReportOver(bool sent)
    {
        // Unsubscribes itself so each ShowAbusePopup gets at most one close callback.
        AbusePopup.OnClose -= OnReportOver;
        SimpleLogger.Logger.Log<AbuseChatHandler>("Report over: " + sent);
        
        // Only a sent report removes the message, from whichever list is visible now; a cancelled
        // one stays marked.
        if (sent)
        {
            if (_chatContext.GlobalChatVisible)
            {
                _chatContext.GlobalMessages.Remove(DirtyMessage);
            }
            else
            {
                _chatContext.OrdenMessages.Remove(DirtyMessage);
            }
            _chatContext.SwitchScrollArea();
            DirtyMessage = null;
        }
    }

    public void Destroy()
    {
        _chatContext.GlobalMessages.OnSelectionChange -= MessageClick;
        _chatContext.OrdenMessages.OnSelectionChange -= MessageClick;
        AbusePopup.OnClose -= OnReportOver;
    }
}
