/*
 * Builds the card for an invitation to join a guild. It names the guild's admin and the guild, and
 * offers join and cancel buttons. The avatar is the admin's photo or country flag, fetched
 * asynchronously, and TryPost stays false until that callback has run. Cancel sends a rejection to
 * the server and removes the card from the chat context's invite list only on success; join goes
 * through the guild member manager using the guild name.
 */
using QuaneRel.Utils;
using UnityEngine;
using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;

public class OrdenInviteContext : ChatCardContext
{
    private bool _inited;

    public OrdenInviteContext(GuildPublishedInfo guild, ChatContext chatContext, bool alreadyRead = false) : base(chatContext, alreadyRead)
    {
        this.guild = guild;
        UsualCardVisible = true;
        SystemMessageVisible = true;
        RightBtnVisible = true;
        LeftBtnVisible = true;
        // Needs guild.Admin to be filled in. The format string takes the admin nickname as its
        // first argument and the guild name as its second.
        SystemMessage = DialogPopup.GREY + string.Format(Language.Get("ORDEN_INVITES"), DialogPopup.YELLOW + guild.Admin.Nickname + DialogPopup.ENDCLR, DialogPopup.WHITE + guild.Name + DialogPopup.ENDCLR) + DialogPopup.ENDCLR;
        RightBtnText = Language.Get("BTN_JOIN");
        RightBtnColor = Pink;
        LeftBtnText = Language.Get("BTN_CANCEL");
        LeftBtnColor = Grey;
        RequestUserIcon();
    }

    public override bool TryPost()
    {
        return _inited && base.TryPost();
    }

    private void RequestUserIcon()
    {
        FacebookPhotosRepository.Instance.TryGetPhoto(guild.Admin.FacebookId, delegate (Texture2D tex)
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
                UserFlag = ResolveFlag(guild.Admin.Country);
            }
            _inited = true;
        });
    }

    protected override void SetGuildInfo()
    {
        SimpleLogger.Logger.Log("OrdenInvite.SetGuildInfo");

        SystemMessage = DialogPopup.GREY + string.Format(Language.Get("ORDEN_INVITES"), DialogPopup.YELLOW + guild.Admin.Nickname + DialogPopup.ENDCLR, DialogPopup.WHITE + guild.Name + DialogPopup.ENDCLR) + DialogPopup.ENDCLR;

        // Runs after a guild refresh, so a changed admin also gets a new photo or flag.
        RequestUserIcon();
    }

    public void InfoClick()
    {
        ShowGuildInfo();
    }

    public void LeftBtnClick()
    {
        _networkManager.Client.MasterService.GuildService.RejectInvite(guild).OnReceived += (res) =>
        {
            SimpleLogger.Logger.Log<OrdenInviteContext>($"cancel invite of guild {guild.Id}: " + (res.HasResult && res.Result ? "done" : "failed"));
            // The card is removed only when the reply has a result and that result is true. A
            // failed reply leaves the card in place for another attempt.
            if (res.HasResult && res.Result)
            {
                _chatContext.OrdenInvites.Remove(this);
            }
        };
    }

    public void RightBtnClick()
    {
        SimpleLogger.Logger.Log<OrdenInviteContext>($"accept invite to guild {guild.Id}");
        // Only a result of 1 is acted on: it fires ShowCreateOrdenQuery with true and turns on
        // chat input. Any other result does nothing, and this card is not removed here in either
        // case.
        OrdenMemberManager.Singleton.Join(guild.Name, (result) =>
        {
            if (result == 1)
            {
                SimpleLogger.Logger.Log<OrdenInviteContext>($"success: invite to guild {guild.Id} accepted");
                _chatContext.WindowEventManager.ShowCreateOrdenQuery.OnNext(true);
                _chatContext.InputVisible = true;
            }
        });
    }
}
