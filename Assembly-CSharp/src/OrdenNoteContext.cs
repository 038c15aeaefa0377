/*
 * Builds an informational guild log card from a text, optionally about a user or a guild. The
 * plain-text constructor sets a fixed flag and is ready at once. The user constructor prefixes the
 * nickname, or a localised "you" label for the local player, and waits for the avatar lookup. The
 * guild constructor prefixes the guild name, shows its badge and is ready at once. InfoClick opens
 * the user or guild profile only when that was allowed at construction.
 */
using QuaneRel;
using QuaneRel.Utils;
using UnityClient;
using UnityClient.UI;
using UnityEngine;
using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

public class OrdenNoteContext : ChatCardContext
{
    private bool _inited;
    /// <summary>
    /// Kept so SetUserInfo and SetGuildInfo can rebuild the message after the name changes.
    /// </summary>
    private string _text;
    private bool _infoAllowed;

    public OrdenNoteContext(string text, ChatContext chatContext) : base(chatContext, false)
    {
        UsualCardVisible = true;
        UserFlagVisible = true;
        SystemMessageVisible = true;
        SystemMessage = text;
        UserFlag = "so";
        _inited = true;
    }

    public OrdenNoteContext(UserPublishedInfo user, string text, bool allowInfo, ChatContext chatContext) : base(chatContext, false)
    {
        this.user = user;
        Init(text, allowInfo);
    }

    public OrdenNoteContext(GuildPublishedInfo guild, string text, bool allowInfo, ChatContext chatContext) : base(chatContext, false)
    {
        this.guild = guild;
        Init(text, allowInfo);
    }

    public override bool TryPost()
    {
        return _inited && base.TryPost();
    }

    private void Init(string text, bool infoBtn)
    {
        UsualCardVisible = true;
        SystemMessageVisible = true;
        _infoAllowed = infoBtn;
        _text = text;

        // The user is checked first, so the note is about the user whenever the user Id is
        // positive. When neither Id is positive, no message is set and _inited stays false, so
        // TryPost never shows the card.
        if (user.Id > 0)
        {
            // Compares ids with the logged-in player, so a note about oneself reads the "you"
            // label instead of the nickname.
            SystemMessage = DialogPopup.GREEN + (_networkManager.Client.User.DbEntity.Id != user.Id ? user.Nickname : Language.Get("ORDEN_YOU_LABEL").Trim()) + DialogPopup.ENDCLR + DialogPopup.GREY + " " + text + DialogPopup.ENDCLR;
            RequestUserIcon();
        }
        else if (guild.Id > 0)
        {
            OrdenBadgeVisible = true;
            SystemMessage = DialogPopup.GREEN + guild.Name + DialogPopup.ENDCLR + DialogPopup.GREY + " " + text + DialogPopup.ENDCLR;
            OrdenBadge = BadgeUtils.Instance.GetCustomBadgeContext(guild, _networkManager);
            // Guild notes make no avatar request, so the card is ready immediately.
            _inited = true;
        }
    }

    private void RequestUserIcon()
    {
        FacebookPhotosRepository.Instance.TryGetPhoto(user.FacebookId, delegate (Texture2D tex)
        {
            if (tex != null)
            {
                UserFlagVisible = false;
                FBIconVisible = true;
                FBIcon = tex;
            }
            else
            {
                FBIconVisible = false;
                UserFlagVisible = true;
                UserFlag = ResolveFlag(user.Country);
            }
            _inited = true;
        });
    }

    protected override void SetGuildInfo()
    {
        SimpleLogger.Logger.Log("LogMessage.SetGuildInfo");

        SystemMessage = DialogPopup.GREEN + guild.Name + DialogPopup.ENDCLR + DialogPopup.GREY + " " + _text + DialogPopup.ENDCLR;
        OrdenBadge = BadgeUtils.Instance.GetCustomBadgeContext(guild, _networkManager);
    }

    protected override void SetUserInfo()
    {
        SimpleLogger.Logger.Log("LogMessage.SetUserInfo");

        SystemMessage = DialogPopup.GREEN + (_networkManager.Client.User.DbEntity.Id != user.Id ? user.Nickname : Language.Get("ORDEN_YOU_LABEL").Trim()) + DialogPopup.ENDCLR + DialogPopup.GREY + " " + _text + DialogPopup.ENDCLR;
        RequestUserIcon();
    }

    public void InfoClick()
    {
        // Notes built without allowInfo ignore clicks. This includes the plain-text constructor,
        // which leaves the flag false.
        if (!_infoAllowed)
        {
            return;
        }

        if (user.Id > 0)
        {
            ShowUserInfo();
        }
        else if (guild.Id > 0)
        {
            ShowGuildInfo();
        }
    }
}
