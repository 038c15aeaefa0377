/*
 * Connects the network chat to the chat screen: incoming messages pass a ban check and the terms
 * flag before joining the global or guild-or-friends list, and SendMessage trims, filters and
 * sends the typed text. Ban state comes from the user record, rechecked at most every 5 seconds,
 * with a popup when it turns on. Support messages from the user record go to the inbox, each id
 * once, with more added whenever user data is updated. Configure must run before the handlers
 * fire, since they read the chat context.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Shared;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;

public class MessageChatHandler : IDestoyable
{
    public static readonly int MaxMessages = 100;

    private readonly BanPopup _chatBanPopup;
    private readonly INetworkManager _networkManager;
    private ChatContext _chatContext;
    private bool _chatBanned;
    /// <summary>
    /// Time.time after which CheckBan reads the user record again; zero forces a read.
    /// </summary>
    private float _banRecheckTime;
    private int _ownRcvdMessages;
    private int _sentMessages;
    /// <summary>
    /// Ids of support messages already put in the inbox, so repeated passes add each one once.
    /// </summary>
    private List<int> _supportMesIDs = new List<int>();

    public MessageChatHandler(INetworkManager networkManager, BanPopup chatBanPopup)
    {
        _networkManager = networkManager;
        _chatBanPopup = chatBanPopup;
    }

    public void Configure(ChatContext chatContext)
    {
        _chatContext = chatContext;
        UnsubscribeFromChatEvents();
        SubscribeForChatEvents();
        InitSupportMessages();
        SimpleLogger.Logger.Log<MessageChatHandler>("Configured", false);
    }

    private void chatContext_VisibleProperty_OnChange()
    {
        // Each time the chat opens, counters reset and the ban is read afresh, showing the popup
        // if it applies.
        if (_chatContext.Visible)
        {
            _sentMessages = _ownRcvdMessages = 0;
            _banRecheckTime = 0;
            CheckBan(true);
        }
    }

    private bool CheckBan(bool showPopup = false)
    {
        // Example: a check at t=10 reads the record and sets the next read for t=15; calls until
        // then return the cached value.
        if (Time.time > _banRecheckTime)
        {
            var banned = _networkManager.Client.User.DbEntity.LobbyGlobalChatBannedUntil != null 
                         && _networkManager.Client.ServerUtcNow < _networkManager.Client.User.DbEntity.LobbyGlobalChatBannedUntil.Value;
            _banRecheckTime = Time.time + 5f;
            if (banned)
            {
                // The popup shows when asked or when the ban has just turned on, so a known ban
                // does not reopen it during silent checks.
                if (showPopup || !_chatBanned)
                {
                    _chatBanPopup.Show(BanPopup.BanType.ChatBan, true, true);
                }
            }

            _chatBanned = banned;
        }
        else if (showPopup && _chatBanned)
        {
            _chatBanPopup.Show(BanPopup.BanType.ChatBan, true, true);
        }

        return _chatBanned;
    }

    private void OnChatMessageReceived(ChatMessageEvent e)
    {
        if (e.NickFrom == null)
        {
            SimpleLogger.Logger.Log<MessageChatHandler>(SimpleLogger.Logger.Level.Error,
                "Recieved msg of NULL-sender" + _ownRcvdMessages);
        }
        else if (e.NickFrom.ToLower().Equals(_networkManager.Client.User.DbEntity.Nickname.ToLower()))
        {
            // Own messages come back through the same event and are counted before the ban and
            // terms filter.
            _ownRcvdMessages++;
        }

        // While banned or before terms are accepted, received messages are dropped, not queued.
        if (CheckBan() || !_chatContext.Accepted)
        {
            return;
        }

        AddChatMessage(e);
    }

    public void SendMessage()
    {
        if (CheckBan(true))
        {
            SimpleLogger.Logger.Log<MessageChatHandler>("Can't sent: Banned", false);
            return;
        }

        // Null text is treated as empty; the input box is cleared afterwards either way.
        var msg = _chatContext.Message == null ? string.Empty : _chatContext.Message.Trim();
        if (!string.IsNullOrEmpty(msg))
        {
            ProfanityScript.Instance.Check(ref msg);
            _networkManager.Client.Chat.SendChatMessage(msg,
                !_chatContext.GlobalChatVisible ? ChatMessageType.GuildOrFriends : ChatMessageType.Global);
            _sentMessages++;
            SimpleLogger.Logger.Log<MessageChatHandler>("Msg sent " + _sentMessages);
            AudioManager.Instance.PlayUISound(MenuSound.UI.ChatMessage, SoundPriority.High);
        }

        _chatContext.Message = string.Empty;
    }

    private void AddChatMessage(ChatMessageEvent info)
    {
        // Placeholders stand in for a missing sender or text; the nickname constructor starts the
        // sender lookup.
        var message = new ChatMessageContext(info.NickFrom ?? "###noname###",
            info.Message ?? "###nomessage###", _chatContext);
        // Messages of any other type get a context but go to no list.
        if (info.Type == ChatMessageType.Global)
        {
            _chatContext.GlobalMessages.Add(message);
        }

        if (info.Type == ChatMessageType.GuildOrFriends)
        {
            _chatContext.OrdenMessages.Add(message);
        }

        Debug.LogFormat("[MessageChatHandler] - AddChatMessage - OK, chat message: {0}, user: {1}", message.ChatMessage, message.User.Nickname);
    }

    private void InitSupportMessages()
    {
        // The first pass takes viewed messages too, passing WasViewed as the already-read flag; a
        // missing CreatedAt shows the current UTC time.
        foreach (var mes in _networkManager.Client.User.DbEntity.IncomingSupportMessages)
        {
            if (_supportMesIDs.Contains(mes.Id))
            {
                continue;
            }
            
            var message = new ChatMessageContext(
                mes.Message + string.Format("\n\n<size=16>{0} GMT\n{1}</size>", mes.CreatedAt.GetValueOrDefault(DateTime.UtcNow).ToString("d MMMM, yyyy, HH:mm"), 
                    string.Format(Language.Get("CHAT_ISSUE_LINE"), mes.IssueId)), _chatContext, mes.WasViewed);
            _chatContext.InboxLog.Add(message);
            _supportMesIDs.Add(mes.Id);
        }
    }

    private void AddNewSupportMessages()
    {
        foreach (var mes in _networkManager.Client.User.DbEntity.IncomingSupportMessages)
        {
            // Later passes take only unread new messages, so a viewed one missed at Configure is
            // not added here.
            if (mes.WasViewed || _supportMesIDs.Contains(mes.Id))
            {
                continue;
            }
            
            var message = new ChatMessageContext(
                mes.Message + string.Format("\n\n<size=16>{0} GMT\n{1}</size>", mes.CreatedAt.GetValueOrDefault(DateTime.UtcNow).ToString("d MMMM, yyyy, HH:mm"), 
                    string.Format(Language.Get("CHAT_ISSUE_LINE"), mes.IssueId)), _chatContext);
            _chatContext.InboxLog.Add(message);
            _supportMesIDs.Add(mes.Id);
        }
    }

    public void SetSupportMessagesToViewedOnServer()
    {
        foreach (var mes in _networkManager.Client.User.DbEntity.IncomingSupportMessages)
        {
            if (!mes.WasViewed)
            {
                // Only the server is told; the local WasViewed flags are not changed here.
                _networkManager.Client.MasterService.SetIncomingSupportMessageViewed(mes.Id, true);
            }
        }
    }

    private void OnMessageNotSent(object sender, ValueChangedEventArgs<StatusCode> e)
    {
        // Acts only on status value 1030 while the chat is visible, adding a right-aligned local
        // notice to the global list.
        if (!_chatContext.Visible || (int)e.Value != 1030)
        {
            return;
        }

        var message = new ChatMessageContext("A message was not sent. Please, check your internet connection...", _chatContext, true, true, true);
        _chatContext.GlobalMessages.Add(message);
    }

    public void Destroy()
    {
        _supportMesIDs.Clear();
        UnsubscribeFromChatEvents();
    }

    private void SubscribeForChatEvents()
    {
        _networkManager.Client.OnStatusChangedHandler += OnMessageNotSent;
        _networkManager.Client.Chat.OnChatMessageReceived += OnChatMessageReceived;
        _networkManager.Client.OnUserDataUpdated += AddNewSupportMessages;
        _chatContext.VisibleProperty.OnChange += chatContext_VisibleProperty_OnChange;
    }

    private void UnsubscribeFromChatEvents()
    {
        // Reads _chatContext, so Configure sets the context before calling this; removing handlers
        // first keeps a repeated Configure from subscribing twice.
        _chatContext.VisibleProperty.OnChange -= chatContext_VisibleProperty_OnChange;
        _networkManager.Client.Chat.OnChatMessageReceived -= OnChatMessageReceived;
        _networkManager.Client.OnUserDataUpdated -= AddNewSupportMessages;
        _networkManager.Client.OnStatusChangedHandler -= OnMessageNotSent;
    }
}
