/*
 * Builds the card for the local player's own pending membership request to a guild. It shows the
 * guild name and a "me" label, with a single cancel button. The avatar comes from the logged-in
 * player's account rather than the guild, and TryPost waits until that lookup has finished. Guild
 * reloads rebuild the message, while user reloads only refresh the avatar.
 */
using QuaneRel.Utils;
using UnityClient;
using UnityClient.UI;
using UnityEngine;
using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;

public class MemberRequestContext : ChatCardContext
{
    private bool _inited;

    public MemberRequestContext(GuildPublishedInfo guild, ChatContext chatContext, bool alreadyRead = false) : base(chatContext, alreadyRead)
    {
        this.guild = guild;
        OwnCardVisible = true;
        SystemMessageVisible = true;
        RightBtnVisible = true;
        SystemMessage = DialogPopup.GREY + string.Format(Language.Get("MEMBERSHIP_REQUESTED"), DialogPopup.WHITE + guild.Name + DialogPopup.ENDCLR).Trim() + DialogPopup.YELLOW + "   " + Language.Get("CHAT_NAME_ME").Trim() + DialogPopup.ENDCLR + DialogPopup.ENDCLR;
        RightBtnText = Language.Get("BTN_CANCEL");
        RightBtnColor = Pink;
        RequestUserIcon();
    }

    public override bool TryPost()
    {
        return _inited && base.TryPost();
    }

    private void RequestUserIcon()
    {
        // Reads the client's own user entity, so the icon reflects the current player and not the
        // inherited user field.
        FacebookPhotosRepository.Instance.TryGetPhoto(_networkManager.Client.User.DbEntity.FacebookId, delegate (Texture2D tex)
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
                UserFlag = ResolveFlag(_networkManager.Client.User.DbEntity.Country);
            }
            _inited = true;
        });
    }

    protected override void SetUserInfo()
    {
        SimpleLogger.Logger.Log("MemberRequest.SetUserInfo");

        RequestUserIcon();
    }

    protected override void SetGuildInfo()
    {
        SimpleLogger.Logger.Log("MemberRequest.SetGuildInfo");

        // Repeats the constructor's message, so a renamed guild shows its new name after
        // ReloadGuild or ShowGuildInfo.
        SystemMessage = DialogPopup.GREY + string.Format(Language.Get("MEMBERSHIP_REQUESTED"), DialogPopup.WHITE + guild.Name + DialogPopup.ENDCLR).Trim() + DialogPopup.YELLOW + "   " + Language.Get("CHAT_NAME_ME").Trim() + DialogPopup.ENDCLR + DialogPopup.ENDCLR;
    }

    public void InfoClick()
    {
        ShowGuildInfo();
    }

    public void RightBtnClick()
    {
    }
}
