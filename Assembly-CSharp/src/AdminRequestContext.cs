/*
 * Builds a chat card that asks the local admin to approve or reject a user's request. The card
 * shows a grey system message with the user's nickname in yellow, plus approve and reject buttons.
 * The constructor fills the text and colours, then starts an asynchronous avatar lookup, and
 * TryPost refuses to show the card until that lookup's callback has run. Each button sends a guild
 * admin request and removes this card from the chat context's admin request list only when the
 * reply is positive.
 */
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using QuaneRel.Utils;
using SlimMath;
using UnityClient;
using UnityEngine;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

public class AdminRequestContext : ChatCardContext
{
    /// <summary>
    /// Set by the avatar callback. Until then TryPost returns false, so the card never appears
    /// without either a photo or a flag.
    /// </summary>
    private bool _inited;

    public AdminRequestContext(UserPublishedInfo user, ChatContext chatContext, bool alreadyRead = false) : base(chatContext, alreadyRead)
    {
        this.user = user;
        UsualCardVisible = true;
        SystemMessageVisible = true;
        RightBtnVisible = true;
        LeftBtnVisible = true;
        SystemMessage = DialogPopup.GREY + string.Format(Language.Get("CLAN_ADMIN_REQUEST"), DialogPopup.YELLOW + user.Nickname + DialogPopup.ENDCLR) + DialogPopup.ENDCLR;
        RightBtnText = Language.Get("CLAN_ADMIN_APPROVE");
        RightBtnColor = Pink;
        LeftBtnText = Language.Get("CLAN_ADMIN_REJECT");
        LeftBtnColor = Grey;
        RequestUserIcon();
    }

    public override bool TryPost()
    {
        return _inited && base.TryPost();
    }

    private void RequestUserIcon()
    {
        // The callback shows the photo when a texture arrives and otherwise shows the flag from
        // ResolveFlag, setting the two visibility flags to opposite values.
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

    protected override void SetUserInfo()
    {
        SimpleLogger.Logger.Log("AdminRequest.SetUserInfo");
        
        // Runs after ReloadUser or ShowUserInfo has refreshed the user field, so the nickname and
        // avatar are rebuilt from the new values.
        SystemMessage = DialogPopup.GREY + string.Format(Language.Get("CLAN_ADMIN_REQUEST"), DialogPopup.YELLOW + user.Nickname + DialogPopup.ENDCLR) + DialogPopup.ENDCLR;

        RequestUserIcon();
    }

    public void InfoClick()
    {
        ShowUserInfo();
    }

    public void LeftBtnClick()
    {
        _networkManager.Client.MasterService.GuildService.Admin.RejectUser(user.Id).OnReceived += (res) =>
        {
            if (res.HasResult && res.Result)
            {
                _chatContext.OrdenAdminRequests.Remove(this);
            }
        };
    }

    public void RightBtnClick()
    {
        _networkManager.Client.MasterService.GuildService.Admin.InviteOrAcceptJoin(user.Id).OnReceived += (res) =>
        {
            if (res.HasResult && res.Result != null && res.Result.Success)
            {
                _chatContext.OrdenAdminRequests.Remove(this);
            }
        };
    }
}
