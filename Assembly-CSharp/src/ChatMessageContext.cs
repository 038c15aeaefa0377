/*
 * Builds the view data for one chat card in three ways: a local support or system text with no
 * network call, a message from a nickname, or one from a user id. For other senders it asks the
 * master service for the user; QueryResponseInit sets name and card side, then RequestUserIcon
 * picks a Facebook photo or a country flag. _inited stays false until that chain ends, and TryPost
 * refuses to post before then.
 */
using System;
using QuaneRel;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Shared;
using UnityEngine;

public class ChatMessageContext : ChatCardContext
{
    /// <summary>
    /// False until the sender's icon or fallback flag is settled; gates TryPost.
    /// </summary>
    private bool _inited;

    public ChatMessageContext(string message, ChatContext chatContext = null, bool alreadyRead = false, bool rightAlign = false, bool hideSender = false) : base(chatContext, alreadyRead)
    {
        // Right-aligned cards show as the player's own; hideSender turns the card into a system
        // message with no name or chat text.
        UsualCardVisible = !rightAlign;
        OwnCardVisible = rightAlign;
        NameVisible = !hideSender;
        ChatMessageVisible = !hideSender;
        SystemMessageVisible = hideSender;
        UserFlagVisible = true;
        Name = Language.Get("CHAT_SUPPORT_NICKNAME");
        var msg = message ?? string.Empty;
        SystemMessage = msg;
        ChatMessage = msg;
        Selected = false;
        UserFlag = "so";
        _inited = true;
    }

    public ChatMessageContext(string nickname, string message, ChatContext chatContext) : base(chatContext, false)
    {
        ChatMessageVisible = true;
        NameVisible = true;
        Name = nickname;
        ChatMessage = message;
        Selected = false;

        // Own messages are matched by case-insensitive nickname and use the local user record, so
        // no server lookup is made.
        var own = _networkManager.Client.User.DbEntity.Nickname ?? string.Empty;
        if (nickname.ToLower().Equals(own.ToLower()))
        {
            user = (User.PublishedInfo)_networkManager.Client.User.DbEntity;
            OwnCardVisible = true;
            AlreadyRead = true;
            Name = Language.Get("CHAT_NAME_ME");
            RequestUserIcon();
        }
        else
        {
            _networkManager.Client.MasterService.GetUser(nickname).OnReceived += QueryResponseInit;
        }
    }

    public ChatMessageContext(int userId, string message, ChatContext chatContext) : base(chatContext)
    {
        ChatMessageVisible = true;
        NameVisible = true;
        ChatMessage = message;
        Selected = false;

        _networkManager.Client.MasterService.GetUser(userId).OnReceived += QueryResponseInit;
    }

    public override bool TryPost()
    {
        return _inited && base.TryPost();
    }

    public void InfoClick()
    {
        ShowUserInfo();
    }

    protected override void SetUserInfo()
    {
        SimpleLogger.Logger.Log("ChatMessageContext.SetUserInfo");

        if (user.Id == _networkManager.Client.User.DbEntity.Id)
        {
            OwnCardVisible = true;
            Name = Language.Get("CHAT_NAME_ME");
        }
        else
        {
            UsualCardVisible = true;
            // Guild data for other users loads through the base implementation, since this class's
            // own ReloadGuild override only logs.
            base.ReloadGuild();
        }

        RequestUserIcon();
    }

    public override void ReloadGuild()
    {
        SimpleLogger.Logger.Log("ChatMessageContext.SetUpdateGuild");
    }

    protected override void SetGuildInfo()
    {
    }

    private void RequestUserIcon()
    {
        FacebookPhotosRepository.Instance.TryGetPhoto(user.FacebookId, tex =>
        {
            if (tex != null)
            {
                UserFlagVisible = false;
                FBIconVisible = true;
                FBIcon = tex;
            }
            else
            {
                // Without a photo the country flag is shown; _inited is set in either branch so
                // TryPost can proceed.
                FBIconVisible = false;
                UserFlagVisible = true;
                UserFlag = ResolveFlag(user.Country);
            }

            _inited = true;
        });
    }

    private void QueryResponseInit(IOperationResult<User.PublishedInfo> res)
    {
        if (res.HasResult && res.Result.IsValid)
        {
            user = res.Result;

            if (user.Id == _networkManager.Client.User.DbEntity.Id)
            {
                OwnCardVisible = true;
                AlreadyRead = true;
                Name = Language.Get("CHAT_NAME_ME");
            }
            else
            {
                UsualCardVisible = true;
                Name = res.Result.Nickname;
            }

            RequestUserIcon();
        }
        else
        {
            // A failed or invalid lookup still ends init with a placeholder flag, so the card can
            // post without sender details.
            UsualCardVisible = true;
            UserFlagVisible = true;
            UserFlag = ResolveFlag("xx");
            _inited = true;
        }
    }

    public void Mark()
    {
        Selected = true;
    }

    public void Unmark()
    {
        Selected = false;
    }
}
