/*
 * Backs a bindable profile screen for one user, who may be the local player or someone else.
 * SetUser stores that user's published info, and ReloadUI copies it into EZData properties and
 * collections that views bind to: name, XP progress, rating, league, per-class play time, a
 * kill-based rate, and friend, block and guild-invite state. Configure must be called after
 * injection to hook guild, friend, rename and guild-event notifications. Dispose removes the
 * network and rename handlers, the visibility handler and the observables held in the disposable
 * set. Guild events rewrite the guild panel only while the screen is visible and shows the local
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using EZData;
using Ninject;
using UnityClient;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient.Store.Purchasers;
using UnityClient.UI;
using QuaneRel.Profiles.Orden;
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.Profiles.Users;
using QuaneRel.Profiles;
using QuaneRel.Socials;
using QuaneRel.UI.Menu.Leagues;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;
using PublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;

namespace QuaneRel.Profiles.Users
{
    /// <summary>
    /// Every reload and button handler reads the shown user from _user, so SetUser must run before
    /// the screen is made visible or any action is taken.
    /// </summary>
    public class UserProfileContext : EZData.Context, IInitializable, IDisposable
    {
		/// <summary>
		/// Properties marked Inject are filled by Ninject after the constructor returns, so they
		/// are still null inside it; only Configure and later calls use them.
		/// </summary>
		[Inject]
		public DialogPopup DialogPopup { get; set; }

		[Inject]
		public UserNamePurchaserPopup UserNamePurchaserPopup { get; set; }

		[Inject]
		public FriendInviteManager FriendInviteManager { get; set; }

		[Inject]
		public LoadingBarContext LoadingBar { get; set; }

		[Inject]
		public AbuseReportContext AbusePopup { get; set; }
		
		/// <summary>
		/// Has no Inject attribute, so it must be assigned from outside; it is read only by the
		/// join-accepted dialog's button callback.
		/// </summary>
		public OrdenMemberManager OrdenMemberManager { get; set; }

		[Inject]
		public OrdenEventManager OrdenEventManager { get; set; }

		/// <summary>
		/// StatContext, WindowsHandler and LeagueBoard are also assigned from outside; only the
		/// clan and league buttons use them.
		/// </summary>
		public StatContext StatContext { get; set; }

		public IWindowsHandler WindowsHandler { get; set; }

	    public LeagueContext LeagueBoard { get; set; }

	    public GCManager GCManager { get; set; }

		/// <summary>
		/// The user whose profile is shown. For the local user it is swapped for the live local
		/// entity each time the screen becomes visible.
		/// </summary>
		private UserPublishedInfo _user;

		/// <summary>
		/// These four services come in through the constructor, so unlike the injected properties
		/// they are ready before Configure runs.
		/// </summary>
		private readonly INetworkManager _networkManager;
		private readonly UserNamePurchaser _userNamePurchaser;
	    private readonly GCManager _gcManager;
	    private readonly ISocialManager _socialManager;

	    /// <summary>
	    /// Set while a login attempt is pending, so repeated reloads do not start a second
	    /// Init/Authenticate; OnGCLogin clears it.
	    /// </summary>
	    private bool _isConnectingGC;
	    /// <summary>
	    /// Holds the observable subscriptions made in Configure so that Dispose can end them
	    /// together.
	    /// </summary>
	    private readonly CompositeDisposable _disposables = new CompositeDisposable();

		/// <summary>
		/// Only plain state is set here, because injected members are not yet available; network
		/// and manager hooks wait for Configure.
		/// </summary>
		public UserProfileContext (INetworkManager networkManager, UserNamePurchaser userNamePurchaser, GCManager gcManager, ISocialManager socialManager)
        {
			_networkManager = networkManager;
			_userNamePurchaser = userNamePurchaser;
	        _gcManager = gcManager;
	        _socialManager = socialManager;

            // Read once at construction; ResolveFbPhoto loads a photo only when this flag is true,
            // so changing the setting later has no effect on this instance.
            Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;

            // Hooked here rather than in Configure so that visibility changes reload the UI even
            // if Configure is never called; Dispose removes it.
            VisibleProperty.OnChange += visibleProperty_OnChange;
		}

	    /// <summary>
	    /// Needs the injected OrdenEventManager, FriendInviteManager and ProfileStats, so it must
	    /// run after injection and only once, because each call adds another set of handlers.
	    /// </summary>
	    public void Configure()
	    {
		    _networkManager.Client.MasterService.GuildService.OnKickedFromGuild += OnKickedFromGuild;
		    _networkManager.Client.MasterService.GuildService.OnJoinRequestAccepted += OnJoinRequestAccepted;
		    _networkManager.Client.MasterService.GuildService.OnJoinRequestRejected += OnJoinRequestRejected;

		    OrdenEventManager.GuildDataReinitialized.Subscribe(OnGuildDataReinitialized).AddTo(_disposables);
		    // Rejections arrive on two paths, the guild service event and this observable, and
		    // both lead to the same dialog method.
		    OrdenEventManager.User_RequestRejectedResponse.Subscribe(OnJoinRequestRejected).AddTo(_disposables);
		    _userNamePurchaser.OnUserRegisterSuccessfull += userNamePurchaser_OnUserRegisterSuccessfull;

		    // These lists can change while the profile is open; each handler refreshes the buttons
		    // only when the changed user is the one shown.
		    FriendInviteManager.FriendListUpdated.Subscribe(UpdateFriendStatus);
		    FriendInviteManager.BlackListUpdated.Subscribe(UpdateBlockStatus);

		    // LogStats configures ProfileStats with the local user, so until the next
		    // FillStatNumbers it holds the local user's stats.
		    LogStats();
	    }

	    /// <summary>
	    /// Left empty; all hookup happens in Configure.
	    /// </summary>
	    public void Initialize()
	    {

	    }

		/// <summary>
		/// Only the change to visible matters: the UI is rebuilt from _user each time the screen
		/// opens, so _user must already be set.
		/// </summary>
		private void visibleProperty_OnChange()
		{
		    if (this.Visible)
		    {
                FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Profile_tab_individual);

				// Compared by Id so that a stale copy of the local user is replaced with the live
				// entity, which picks up changes made since SetUser.
				if (_user.Id == _networkManager.Client.User.DbEntity.Id)
				{
					_user = (UserPublishedInfo)_networkManager.Client.User.DbEntity;
				}

				ReloadUI();
            }
		}

		/// <summary>
		/// Runs after a successful name purchase. The local user's _user copy and the bound Name
		/// and Country are patched directly, without a full ReloadUI.
		/// </summary>
		private void userNamePurchaser_OnUserRegisterSuccessfull ()
		{
			if (IsLocalUser)
			{
                _user.Nickname = _networkManager.Client.User.DbEntity.Nickname;
                _user.Country = _networkManager.Client.User.DbEntity.Country;
                // Lower-cased to match the form ReloadUI writes.
                Country = _networkManager.Client.User.DbEntity.Country.ToLower();
                Name = _networkManager.Client.User.DbEntity.Nickname;
                SimpleLogger.Logger.Log("userNamePurchaser_OnUserRegisterSuccessfull, " + _networkManager.Client.User.DbEntity.Nickname);
			}
		}
		
		/// <summary>
		/// IsLocalUser is derived here and nowhere else, so it describes the user passed in;
		/// retrieveGuild additionally fetches guild details from the server.
		/// </summary>
		public virtual void SetUser(UserPublishedInfo user, bool retrieveGuild = false)
		{
		    _user = user;

		    // Must be set before ReloadUI, which uses it to decide on the login attempt and the
		    // invite flags.
		    IsLocalUser = _user.Id == _networkManager.Client.User.DbEntity.Id;
		    SimpleLogger.Logger.Log("Init user " + user.Nickname + " " + (IsLocalUser ? "local" : string.Empty));

            ReloadUI();

            if (retrieveGuild)
            {
                ReloadGuild();
            }
		}

		/// <summary>
		/// Copies every bound value from _user. The steps must follow in order, because the kill
		/// and death lookups read ProfileStats after FillStatNumbers has configured it.
		/// </summary>
		protected virtual void ReloadUI()
		{
            Name = _user.Nickname;
			Signature = _user.Signature;
		    Country = _user.Country.ToLower();
		    // The local user is always shown as online, whatever IsActive says.
		    Online = _user.IsActive || _user.Id == _networkManager.Client.User.DbEntity.Id;
            InTeam = _user.IsWithTeam;
            ResolveFbPhoto();

            Xp = _user.XP.ToString();
			XPNeedToNextLevel = _networkManager.Client.Balance.Player.GetXPDeltaToNextLevel(_user.Level).ToString();
			// Progress within the current level as a fraction. With a level minimum of 1000, a
			// delta of 500 and XP of 1250, it gives (1250 - 1000) / 500 = 0.5.
			UserXP = (_user.XP - _networkManager.Client.Balance.Player.GetMinXPForLevel(_user.Level))/ (float)_networkManager.Client.Balance.Player.GetXPDeltaToNextLevel(_user.Level);
            Level = _user.Level.ToString();

            Rating = _user.Rating.ToString();
            League = new LeagueProgress.LeagueInfo(_user, _networkManager, 0);

            // Called with the shown user itself, so the Id check inside always passes and both
            // button states are computed.
            UpdateFriendStatus(_user);
            UpdateBlockStatus(_user);

            FillStatNumbers();
            FillClassesGrid();

            // When Characters is null, FillStatNumbers has returned early, so ProfileStats is not
            // reconfigured and the lookups are skipped.
            if (_user.Characters != null)
            {
                // Stat items are keyed by their localized text, so this looks up the localized
                // value of "KILLS"; First throws if no item has that key.
                TotalKills = Convert.ToInt32(this.ProfileStats.Stats.Items.First(x => x.Key == Language.Get("Kills".ToUpperInvariant(),"localization")).Value);
                int deaths = Convert.ToInt32(this.ProfileStats.Stats.Items.First (x => x.Key == Language.Get("Deaths".ToUpperInvariant(), "localization")).Value);
				// With 20 kills and 5 deaths: 5/20 = 0.25, so 100 × 0.75 = 75. When deaths equal
				// or exceed kills, the clamp gives 0, and zero kills also gives 0.
				WinRate = (TotalKills != 0) ? Mathf.RoundToInt(100f * (1 - Mathf.Clamp01(deaths / (float)TotalKills))) : 0;
            }
            else
            {
                TotalKills = WinRate = 0;
            }

		    // Cleared before each reload, so another user's profile never shows a leftover name;
		    // only a login for the local user can fill it again.
		    GCName = string.Empty;

		    if (IsLocalUser)
		    {
		        GCLogin();
		    }

            // Allowed only for another user who is in no guild, while the local player is in a
            // guild that still has room below GuildMaxUsers.
            InviteVisible = !IsLocalUser && _networkManager.Client.MasterService.GuildService.InGuild && _user.GuildId == 0 && _networkManager.Client.MasterService.GuildService.Guild.Members.Length < _networkManager.Client.StaticData.GuildMaxUsers;
            // True when the local guild's admin invite list already contains the shown user.
            InviteSent = !IsLocalUser && _networkManager.Client.MasterService.GuildService.InGuild && _networkManager.Client.MasterService.GuildService.Admin.Invites.Any(u => u.Id == _user.Id);
        }

        /// <summary>
        /// Returns early while an attempt is pending. If the manager is already authenticated, the
        /// name is set at once.
        /// </summary>
        public void GCLogin()
	    {
	        if (_isConnectingGC)
	        {
                return;
	        }

            _isConnectingGC = true;

            if (!_gcManager.Authenticated)
	        {
                SimpleLogger.Logger.Log<UserProfileContext>("GCLogin -> GCManager.Init()");
                _gcManager.Init();
                SimpleLogger.Logger.Log<UserProfileContext>("GCLogin -> GCManager.Authenticate()");
                _gcManager.Authenticate();

                // After Authenticate, this timer always reports failure after 10 seconds, which
                // clears the pending flag and leaves GCName empty. A later GCLogin, once the
                // manager is authenticated, takes the other branch and fills the name.
                Observable.Timer(TimeSpan.FromSeconds(10)).Subscribe(
                    (param) =>
		            {
                        OnGCLogin(false);
		            }
                );
	        }
	        else
	        {
                OnGCLogin(true);
	        }
	    }

	    /// <summary>
	    /// The only place the pending flag is cleared; on failure the name is set to empty rather
	    /// than left unchanged.
	    /// </summary>
	    private void OnGCLogin(bool res)
	    {
	        _isConnectingGC = false;

	        GCName = res ? _gcManager.UserName : string.Empty;
	    }

        /// <summary>
        /// Chooses the label by priority: an outgoing invite first, then an incoming one, then an
        /// existing friendship, otherwise an add prompt. Only the unfriend label goes through
        /// localization.
        /// </summary>
        private void UpdateFriendStatus(UserPublishedInfo user)
        {
            if (_user.Id == user.Id)
            {
                var isFriendInvitation =_networkManager.Client.MasterService.FriendService.OutgoingInvites.Count(x => x.Id == _user.Id) > 0;
                FriendRequestSent = isFriendInvitation;

                if(isFriendInvitation)
                {
                    FriendBtnText = "Cancel request";
                }
                else if (_networkManager.Client.MasterService.FriendService.IncomingInvites.Count(x => x.Id == _user.Id) > 0)
                {
                    FriendBtnText = "Accept request";
                }
                else if (_networkManager.Client.MasterService.FriendService.Friends.Count(x => x.User.Id == _user.Id) > 0)
                {
                    FriendBtnText = Language.Get("BTN_UNFRIEND","localization");
                }
                else
                {
                    FriendBtnText = "Add to friends";
                }
            }
        }

        /// <summary>
        /// Events for other users are ignored. Blocked and the label are derived from the banned
        /// list each time, not toggled.
        /// </summary>
        private void UpdateBlockStatus(UserPublishedInfo user)
        {
            if (_user.Id == user.Id)
            {
                Blocked = _networkManager.Client.MasterService.FriendService.BannedUsers.Count(x => x.Id == _user.Id) > 0;
                BlockBtnText = Blocked == false ? "Block user" : "Unblock user";
            }
        }

        /// <summary>
        /// Rebuilds Classes from static class data, so every playable class appears even if the
        /// user never played it. Rows are sorted by play time and given bars relative to the
        /// longest.
        /// </summary>
        private void FillClassesGrid()
        {
            Classes.Clear();

			// A null Characters list is treated as empty, so every class then gets "0 h" and a
			// zero lifetime.
			List<CharacterPublicInfoHolder> characters = _user.Characters != null ? _user.Characters.ToList() : new List<CharacterPublicInfoHolder>();
            List<CharacterClass> staticClass = _networkManager.Client.StaticData.Classes.Values.ToList();

            // The 5 is only the initial capacity; the list grows to hold every playable class.
            List<StatBriefCharacter> list = new List<StatBriefCharacter>(5);

            foreach (CharacterClass cl in staticClass)
            {
                // Non-playable static classes get no row.
                if(!cl.Playable)
                {
                    continue;
                }

                // Unlocked is always true here, so Selected below depends only on whether the
                // class id matches the selected character.
                StatBriefCharacter newCharacter = new StatBriefCharacter()
                {
                    ClassId = cl.Id,
                    ClassIcon = cl.Id.ToString(),
                    IsMelee = cl.Melee,
                    Name = Language.Get("HERO_ID_" + cl.Id.ToString() + "_FULLNAME", "localization").ToUpper(),
                    Unlocked = true
                };

                if(_user.SelectedCharacter != null)
                {
                    newCharacter.Selected = (cl.Id == _user.SelectedCharacter.ClassId && newCharacter.Unlocked);

                    if (newCharacter.Selected)
                    {
                        // list.Count is the number of classes added before the selected one. Five
                        // or fewer earlier rows set the slider to 0; with six or more it is set to
                        // 1.
                        ClassesSlider = (list.Count <= 5 ? 0 : 1);
                    }
                }

                CharacterPublicInfoHolder charInfo = characters.Find(info => info.ClassId == cl.Id);

                if (charInfo != null)
                {
                    // TotalLifeTime is divided by 3,600,000, which treats it as milliseconds and
                    // gives hours.
                    float hours = charInfo.TotalLifeTime / (1000 * 60 * 60.0f);

                    // Example: 1,800,000 gives 0.5 h, shown as "30 min"; 5,400,000 gives 1.5,
                    // shown as "1.5 h"; 0 or less gives "0 h".
                    newCharacter.Hours = (hours <= 0) ? "0" : (hours < 1) ? Math.Round(hours * 60).ToString() : hours.ToString("0.0");
                    newCharacter.Hours += ((hours < 1) && (hours > 0)) ? " min" : " h";

                    newCharacter.Lifetime = charInfo.TotalLifeTime;
                }
                else
                {
                    newCharacter.Hours = "0 h";
                    newCharacter.Lifetime = 0;
                }

                list.Add(newCharacter);
            }

            // Sorted descending by lifetime, so list[0] holds the longest time that the bar
            // scaling below uses.
            list.Sort((c1, c2) => c2.Lifetime.CompareTo(c1.Lifetime));

            foreach (StatBriefCharacter c in list)
            {
                // Every bar is scaled against the longest lifetime, which is first after the
                // descending sort. That class fills 1/1.25 = 0.8 of its bar, so no bar is ever
                // full; with lifetimes 100 and 50 the bars are 0.8 and 0.4. If the longest
                // lifetime is 0, every bar is empty.
                c.HoursBar = list[0].Lifetime > 0 ? c.Lifetime / (list[0].Lifetime * 1.25f) : 0;
                Classes.Add(c);
            }
        }

        /// <summary>
        /// ProfileStats is left unchanged when the user has no Characters, so it can still hold the
        /// previous user's or the local user's stats.
        /// </summary>
        private void FillStatNumbers()
        {
            if (_user.Characters == null)
            {
                return;
            }

            ProfileStats.Configure(_user, false);
        }

        /// <summary>
        /// HasFbIcon is reset first so that the previous user's photo is hidden until the callback
        /// supplies a new texture. Nothing is requested when Adult is false.
        /// </summary>
        private void ResolveFbPhoto()
        {
            HasFbIcon = false;
            if(Adult)
            {
                // The callback may come later; a null texture leaves the icon hidden.
                FacebookPhotosRepository.Instance.TryGetPhoto(_user.FacebookId, tex =>
                {
                    if(tex != null)
                    {
                        FBIcon = tex;
                        HasFbIcon = true;
                    }
                });
            }
        }

		/// <summary>
		/// The guild panel is emptied at once and refilled only when the server returns a valid
		/// guild. A GuildId of 0 or less means no request is made.
		/// </summary>
		private void ReloadGuild()
        {
			OrdenInfos.SetEmpty();

            if (_user.GuildId > 0)
            {
                LoadingBar.SetLoading(true);
                // The loading bar is switched off in every received case, including missing or
                // invalid results, so it cannot stay on after a reply.
                _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(_user.GuildId).OnReceived += (res) =>
                {
                    if (res.HasResult)
					{
                        if (res.Result.IsValid)
						{
                            OrdenInfos.SetInfo(res.Result, _networkManager.Client.StaticData.GuildMaxUsers, _networkManager);
						}
					}

                    LoadingBar.SetLoading(false);
                };
            }
		}

        /// <summary>
        /// An Id of 0, as in a fresh PublishedInfo, means no guild: the panel stays empty and the
        /// user's GuildId becomes 0. The invite flags are recomputed because they depend on guild
        /// membership.
        /// </summary>
        private void SetGuild(PublishedInfo guildInfo)
        {
            _user.GuildId = guildInfo.Id;
            OrdenInfos.SetEmpty();
            if (guildInfo.Id > 0)
            {
                OrdenInfos.SetInfo(guildInfo, _networkManager.Client.StaticData.GuildMaxUsers, _networkManager);
            }

            InviteVisible = !IsLocalUser && _networkManager.Client.MasterService.GuildService.InGuild && _user.GuildId == 0 && _networkManager.Client.MasterService.GuildService.Guild.Members.Length < _networkManager.Client.StaticData.GuildMaxUsers;
            InviteSent = !IsLocalUser && _networkManager.Client.MasterService.GuildService.InGuild && _networkManager.Client.MasterService.GuildService.Admin.Invites.Any(u => u.Id == _user.Id);
        }

        /// <summary>
        /// The profile is updated only when it is open on the local user, but the dialog is shown
        /// in every case.
        /// </summary>
        private void OnKickedFromGuild(PublishedInfo info)
        {
            if (Visible && IsLocalUser)
                SetGuild(new PublishedInfo());

            // A null callback gives the dialog no extra action on its button.
            this.DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
            this.DialogPopup.Show(string.Format(Language.Get("YOU_EXCLUDED_FROM_CLAN", "localization"), info.Name));
        }

        /// <summary>
        /// As with a kick, the panel changes only when the local profile is visible, while the
        /// dialog always appears.
        /// </summary>
        private void OnJoinRequestAccepted(PublishedInfo info)
        {
            SimpleLogger.Logger.Log<UserProfileContext>("join request is approved, guild " + info.Id);

            if (Visible && IsLocalUser)
                SetGuild(info);

            // The button callback asks the member manager to show the join reward; that manager
            // must have been assigned by then.
            this.DialogPopup.Init(() => { this.OrdenMemberManager.TryShowJoinReward(false); return true; }, DialogPopup.ButtonColor.BLUE);
            this.DialogPopup.Show(string.Format(Language.Get("YOU_TAKEN_INTO_CLAN", "localization"), info.Name));
        }

        private void OnJoinRequestRejected(PublishedInfo info)
        {
            this.DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
            // The guild name is wrapped in the dialog's green and end-color markers.
            this.DialogPopup.Show(string.Format(Language.Get("CLAN_REJECTED_YOUR_REQUEST", "localization"), DialogPopup.GREEN + info.Name + DialogPopup.ENDCLR));
        }

        /// <summary>
        /// Fires when guild data is reloaded; only a visible local profile is refreshed.
        /// </summary>
        private void OnGuildDataReinitialized(PublishedInfo result)
        {
            if (Visible && IsLocalUser)
            {
                SetGuild(result);
            }
        }

        /// <summary>
        /// Writes the local user's stats to the log as "&lt;key&gt; value | " pairs; a side effect
        /// is that ProfileStats is configured for the local user.
        /// </summary>
        private void LogStats()
        {
            ProfileStats.Configure((UserPublishedInfo)_networkManager.Client.User.DbEntity, true);
            string s = "User " + _networkManager.Client.User.DbEntity.Id + " stats: ";
            foreach (ProfileStatItem v in ProfileStats.Stats.Items)
            {
                s += "<" + v.Key + "> " + v.Value + " | ";
            }
            SimpleLogger.Logger.Log<UserProfileContext>(s);
        }

        /// <summary>
        /// Undoes the constructor's visibility hook, the guild-service and rename handlers from
        /// Configure, and the observables in _disposables.
        /// </summary>
        public void Dispose()
        {
            _networkManager.Client.MasterService.GuildService.OnKickedFromGuild -= OnKickedFromGuild;
            _networkManager.Client.MasterService.GuildService.OnJoinRequestAccepted -= OnJoinRequestAccepted;
            _networkManager.Client.MasterService.GuildService.OnJoinRequestRejected -= OnJoinRequestRejected;
            _userNamePurchaser.OnUserRegisterSuccessfull -= userNamePurchaser_OnUserRegisterSuccessfull;
            VisibleProperty.OnChange -= visibleProperty_OnChange;
            _disposables.Dispose();
        }

		/// <summary>
		/// Does nothing on other users' profiles.
		/// </summary>
		public void ChangeName()
		{
            if (IsLocalUser)
            {
                UserNamePurchaserPopup.Initialize(true);
                UserNamePurchaserPopup.ShowPopup();
            }
		}

        /// <summary>
        /// Acts by priority: an existing friend is unfriended, then an outgoing invite is
        /// cancelled, then an incoming invite is accepted, otherwise a request is sent. This order
        /// differs from the label order in UpdateFriendStatus.
        /// </summary>
        public void OnFriendButton()
        {
            if (_networkManager.Client.MasterService.FriendService.Friends.Count(x => x.User.Id == _user.Id) > 0)
            {
                FriendInviteManager.Unfriend(_user);
            }
            else if (_networkManager.Client.MasterService.FriendService.OutgoingInvites.Count(x => x.Id == _user.Id) > 0)
            {
                FriendInviteManager.CancelRequest(_user);
            }
            else if (_networkManager.Client.MasterService.FriendService.IncomingInvites.Count(x => x.Id == _user.Id) > 0)
            {
                FriendInviteManager.AcceptRequest(_user, true, null);
            }
            else
            {
                FriendInviteManager.FriendRequest(_user);
            }
        }

        /// <summary>
        /// Chooses block or unblock from the current banned list rather than from the Blocked
        /// property.
        /// </summary>
        public void OnBlockButton()
        {
            if (_networkManager.Client.MasterService.FriendService.BannedUsers.Count(x => x.Id == _user.Id) == 0)
            {
                FriendInviteManager.Block(_user, false, null);
            }
            else
            {
                FriendInviteManager.Unblock(_user, false, null);
            }
        }

		/// <summary>
		/// The signature is trimmed and checked locally before anything is sent; a failed check
		/// shows a dialog and sends nothing.
		/// </summary>
		public void ChangeSignature()
		{
		    // Null becomes empty, so a cleared signature is sent as "" and never as null.
		    Signature = Signature == null ? string.Empty : Signature.Trim();

			if(!ProfanityScript.Instance.Check(Signature))
			{
                // Confirming the dialog restores the field to the user's stored signature,
                // trimmed, which discards the rejected text.
                this.DialogPopup.Init(() => { Signature = _user.Signature == null ? string.Empty : _user.Signature.Trim(); return true; },DialogPopup.ButtonColor.BLUE);
                this.DialogPopup.Show(Language.Get("SIGNATURE_IS_TOO_OBSCENCE", "localization"));
                return;
            }

			// On failure an error dialog with code E4401 is shown and logged; on success only a
			// log line is written.
			_networkManager.Client.MasterService.SetUserSignature(Signature).OnReceived += (res) =>
			{
				if(res.HasResult && res.Result)
				{
					SimpleLogger.Logger.Log("Signature changed successfull");
				}
				else
				{
                    this.DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                    this.DialogPopup.Show(String.Format(Language.Get("COMMON_TRANSACTION_ERROR", "localization"), "(E4401)"));
					SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Error,"Change signature failed (E4401)");
				}
			};
		}

        /// <summary>
        /// Does nothing when the user has no guild. The clan view receives a PublishedInfo that
        /// carries only the Id.
        /// </summary>
        public void ShowUserClan()
        {
            if(_user.GuildId > 0)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Profile_tab_individual, "clan");
                StatContext.OpenClanUpdated(new PublishedInfo() { Id = _user.GuildId });
            }
        }

        /// <summary>
        /// Always opens the league window. SwitchSearchType is called only when the board is on
        /// Orden search.
        /// </summary>
        public void ShowUserLeague()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Profile_tab_individual, "leagues_individual");
            WindowsHandler.ShowWindowByName(WindowType.League, true);
            if (LeagueBoard.SearchType == SearchTypes.Orden)
            {
                LeagueBoard.SwitchSearchType();
            }
        }

        public void ShowClanLeague()
        {
            // The UI event is registered even when the user has no guild, but the window opens
            // only for a user who has one.
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Profile_tab_individual, "leagues_clan");

            if (_user.GuildId > 0)
            {
                WindowsHandler.ShowWindowByName(WindowType.League, true);
                if (LeagueBoard.SearchType == SearchTypes.Player)
                {
                    LeagueBoard.SwitchSearchType();
                }
            }
        }

        public void ShowAchievements()
        {
            _socialManager.ShowAchievementsUI();
        }

        /// <summary>
        /// Passes the shown user's id, nickname and signature, as held in _user.
        /// </summary>
        public void ReportAbuse()
	    {
	        AbusePopup.ShowForUser(_user.Id, _user.Nickname, _user.Signature);
	    }

		/// <summary>
		/// Each bindable value uses the same pattern: a private EZData Property that views bind to,
		/// exposed as a ...Property getter, and a plain accessor that reads and writes its value.
		/// </summary>
		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		public Property<bool> VisibleProperty {
			get {
				return this._privateVisibleProperty;
			}
		}
		public bool Visible {
			get { return this.VisibleProperty.GetValue();}
			set { this.VisibleProperty.SetValue(value);}
		}
		
		private readonly Property<bool> _privateIsLocalUserProperty = new Property<bool>();
		public Property<bool> IsLocalUserProperty {
			get {
				return this._privateIsLocalUserProperty;
			}
		}
		public bool IsLocalUser {
			get { return this.IsLocalUserProperty.GetValue();}
			set { this.IsLocalUserProperty.SetValue(value);}
		}
		
		private readonly Property<UnityEngine.Texture2D> _privateFBIconProperty = new Property<UnityEngine.Texture2D>();
		public Property<UnityEngine.Texture2D> FBIconProperty {
			get {
				return this._privateFBIconProperty;
			}
		}
		public UnityEngine.Texture2D FBIcon {
			get { return this.FBIconProperty.GetValue();}
			set { this.FBIconProperty.SetValue(value);}
		}
		
		private readonly Property<bool> _privateHasFbIconProperty = new Property<bool>();
		public Property<bool> HasFbIconProperty {
			get {
				return this._privateHasFbIconProperty;
			}
			}
            
		public bool HasFbIcon {
			get { return this.HasFbIconProperty.GetValue();}
			set { this.HasFbIconProperty.SetValue(value);}
		}

		private readonly Property<string> _privateSignatureProperty = new Property<string>();
		public Property<string> SignatureProperty {
			get {
				return this._privateSignatureProperty;
			}
		}
		/// <summary>
		/// Setting the signature also updates SignatureVisible, which is true only for a non-null,
		/// non-empty string.
		/// </summary>
		public string Signature {
			get { return this.SignatureProperty.GetValue();}
			set { this.SignatureProperty.SetValue(value);
                this.SignatureVisible = value != null && (value.Length > 0);
			}
		}
		
		private readonly Property<bool> _privateSignatureVisibleProperty = new Property<bool>();
		public Property<bool> SignatureVisibleProperty {
			get {
				return this._privateSignatureVisibleProperty;
			}
		}
		public bool SignatureVisible {
			get { return this.SignatureVisibleProperty.GetValue();}
			set { this.SignatureVisibleProperty.SetValue(value);}
		}

		private readonly Property<string> _privateClassIconProperty = new Property<string>();
		public Property<string> ClassIconProperty {
			get {
				return this._privateClassIconProperty;
			}
		}
		public string ClassIcon {
			get { return this.ClassIconProperty.GetValue();}
			set { this.ClassIconProperty.SetValue(value);}
		}

		private readonly Property<bool> _privateOnlineProperty = new Property<bool>();
		public Property<bool> OnlineProperty {
			get {
				return this._privateOnlineProperty;
			}
		}
		public bool Online {
			get { return this.OnlineProperty.GetValue();}
			set { this.OnlineProperty.SetValue(value);}
		}
		
		private readonly Property<bool> _privateInTeamProperty = new Property<bool>();
		public Property<bool> InTeamProperty {
			get {
				return this._privateInTeamProperty;
			}
		}
		public bool InTeam {
			get { return this.InTeamProperty.GetValue();}
			set { this.InTeamProperty.SetValue(value);}
		}

		private readonly Property<string> _privateNameProperty = new Property<string>();
		public Property<string> NameProperty {
			get {
				return this._privateNameProperty;
			}
		}
		public string Name {
			get { return this.NameProperty.GetValue();}
			set { this.NameProperty.SetValue(value);}
		}

        private readonly Property<string> _privateCountryProperty = new Property<string>();
        public Property<string> CountryProperty
        {
            get
            {
                return this._privateCountryProperty;
            }
        }
        public string Country
        {
            get { return this.CountryProperty.GetValue(); }
            set { this.CountryProperty.SetValue(value); }
        }

        private readonly Property<string> _privateCountryNameProperty = new Property<string>();
        public Property<string> CountryNameProperty
        {
            get
            {
                return this._privateCountryNameProperty;
            }
        }
        public string CountryName
        {
            get { return this.CountryNameProperty.GetValue(); }
            set { this.CountryNameProperty.SetValue(value); }
        }

		/// <summary>
		/// Bound guild panel; ReloadGuild and SetGuild clear it with SetEmpty before filling it.
		/// </summary>
		public readonly VariableContext<StatBriefOrden> OrdenInfosEzVariableContext = new VariableContext<StatBriefOrden>(null);
		public StatBriefOrden OrdenInfos {
			get { return this.OrdenInfosEzVariableContext.Value;}
			set { this.OrdenInfosEzVariableContext.Value = value;}
		}

        private readonly Property<string> _privateXpProperty = new Property<string>();
        public Property<string> XpProperty
        {
            get
            {
                return this._privateXpProperty;
            }
        }
        public string Xp
        {
            get { return this.XpProperty.GetValue(); }
            set { this.XpProperty.SetValue(value); }
        }

        private readonly Property<string> _privateXPNeedToNextLevelProperty = new Property<string>();
        public Property<string> XPNeedToNextLevelProperty
        {
            get
            {
                return this._privateXPNeedToNextLevelProperty;
            }
        }
        public string XPNeedToNextLevel
        {
            get { return this.XPNeedToNextLevelProperty.GetValue(); }
            set { this.XPNeedToNextLevelProperty.SetValue(value); }
        }

        private readonly Property<float> _privateUserXPProperty = new Property<float>();
        public Property<float> UserXPProperty
        {
            get
            {
                return this._privateUserXPProperty;
            }
        }
        public float UserXP
        {
            get { return this.UserXPProperty.GetValue(); }
            set { this.UserXPProperty.SetValue(value); }
        }

		private readonly Property<string> _privateLevelProperty = new Property<string>();
		public Property<string> LevelProperty {
			get {
				return this._privateLevelProperty;
			}
		}
		public string Level {
			get { return this.LevelProperty.GetValue();}
			set { this.LevelProperty.SetValue(value);}
		}

		private readonly Property<string> _privateRatingProperty = new Property<string>();
		public Property<string> RatingProperty {
			get {
				return this._privateRatingProperty;
			}
		}
		public string Rating {
			get { return this.RatingProperty.GetValue();}
			set { this.RatingProperty.SetValue(value);}
		}

		private readonly Property<int> _privateWinRateProperty = new Property<int>();
		public Property<int> WinRateProperty {
			get {
				return this._privateWinRateProperty;
			}
		}
		public int WinRate {
			get { return this.WinRateProperty.GetValue();}
			set { this.WinRateProperty.SetValue(value);}
		}

		private readonly Property<int> _privateTotalKillsProperty = new Property<int>();
		public Property<int> TotalKillsProperty {
			get {
				return this._privateTotalKillsProperty;
			}
		}
		public int TotalKills {
			get { return this.TotalKillsProperty.GetValue();}
			set { this.TotalKillsProperty.SetValue(value);}
		}

		private readonly Property<bool> _privateInviteVisibleProperty = new Property<bool>();
		public Property<bool> InviteVisibleProperty {
			get {
				return this._privateInviteVisibleProperty;
			}
		}
		public bool InviteVisible {
			get { return this.InviteVisibleProperty.GetValue();}
			set { this.InviteVisibleProperty.SetValue(value);}
		}
		
		private readonly Property<bool> _privateInviteSentProperty = new Property<bool>();
		public Property<bool> InviteSentProperty {
			get {
				return this._privateInviteSentProperty;
			}
		}
		public bool InviteSent {
			get { return this.InviteSentProperty.GetValue();}
			set { this.InviteSentProperty.SetValue(value);}
		}

		/// <summary>
		/// ProfileStats is injected through its setter into this variable context; ReloadUI,
		/// FillStatNumbers and LogStats all reconfigure that one shared instance.
		/// </summary>
		public readonly VariableContext<UserStats> ProfileStatsEzVariableContext = new VariableContext<UserStats>(null);
		[Inject]
		public UserStats ProfileStats {
			get { return this.ProfileStatsEzVariableContext.Value;}
			set { this.ProfileStatsEzVariableContext.Value = value;}
		}

		private readonly Property<int> _privateFirstGobletCountProperty = new Property<int>();
		public Property<int> FirstGobletCountProperty {
			get {
				return this._privateFirstGobletCountProperty;
			}
		}
		public int FirstGobletCount {
			get { return this.FirstGobletCountProperty.GetValue();}
			set { this.FirstGobletCountProperty.SetValue(value);}
		}
		
		private readonly Property<int> _privateSecondGobletCountProperty = new Property<int>();
		public Property<int> SecondGobletCountProperty {
			get {
				return this._privateSecondGobletCountProperty;
			}
		}
		public int SecondGobletCount {
			get { return this.SecondGobletCountProperty.GetValue();}
			set { this.SecondGobletCountProperty.SetValue(value);}
		}
		
		private readonly Property<int> _privateThirdGobletCountProperty = new Property<int>();
		public Property<int> ThirdGobletCountProperty {
			get {
				return this._privateThirdGobletCountProperty;
			}
		}
		public int ThirdGobletCount {
			get { return this.ThirdGobletCountProperty.GetValue();}
			set { this.ThirdGobletCountProperty.SetValue(value);}
		}

		public readonly VariableContext<LeagueProgress.LeagueInfo> LeagueEzVariableContext = new VariableContext<LeagueProgress.LeagueInfo>(null);
		public LeagueProgress.LeagueInfo League {
			get { return this.LeagueEzVariableContext.Value;}
			set { this.LeagueEzVariableContext.Value = value;}
		}

		/// <summary>
		/// Refilled from scratch by FillClassesGrid, already sorted and with bars set, before each
		/// row is added.
		/// </summary>
		private readonly Collection<StatBriefCharacter> _privateClasses = new Collection<StatBriefCharacter>(false);
		public Collection<StatBriefCharacter> Classes {
			get {
				return this._privateClasses;
			}
		}

		private readonly Property<float> _privateClassesSliderProperty = new Property<float>();
		public Property<float> ClassesSliderProperty {
			get {
				return this._privateClassesSliderProperty;
			}
		}
		public float ClassesSlider {
			get { return this.ClassesSliderProperty.GetValue();}
			set { this.ClassesSliderProperty.SetValue(value);}
		}

		private readonly Property<string> _privateGCNameProperty = new Property<string>();
		public Property<string> GCNameProperty {
			get {
				return this._privateGCNameProperty;
			}
		}
		public string GCName {
			get { return this.GCNameProperty.GetValue();}
			set { this.GCNameProperty.SetValue(value);}
		}

		private readonly Property<bool> _privateAdultProperty = new Property<bool>();
		public Property<bool> AdultProperty {
			get {
				return this._privateAdultProperty;
			}
		}
		public bool Adult {
			get { return this.AdultProperty.GetValue();}
			set { this.AdultProperty.SetValue(value);}
		}

		private readonly Property<bool> _privateBlockedProperty = new Property<bool>();
		public Property<bool> BlockedProperty {
			get {
				return this._privateBlockedProperty;
			}
		}
		public bool Blocked {
			get { return this.BlockedProperty.GetValue();}
			set { this.BlockedProperty.SetValue(value);}
		}
		
		private readonly Property<string> _privateBlockBtnTextProperty = new Property<string>();
		public Property<string> BlockBtnTextProperty {
			get {
				return this._privateBlockBtnTextProperty;
			}
		}
		public string BlockBtnText {
			get { return this.BlockBtnTextProperty.GetValue();}
			set { this.BlockBtnTextProperty.SetValue(value);}
		}
		
		private readonly Property<bool> _privateFriendRequestSentProperty = new Property<bool>();
		public Property<bool> FriendRequestSentProperty {
			get {
				return this._privateFriendRequestSentProperty;
			}
		}
		public bool FriendRequestSent {
			get { return this.FriendRequestSentProperty.GetValue();}
			set { this.FriendRequestSentProperty.SetValue(value);}
		}
		
		private readonly Property<string> _privateFriendBtnTextProperty = new Property<string>();
		public Property<string> FriendBtnTextProperty {
			get {
				return this._privateFriendBtnTextProperty;
			}
		}
		public string FriendBtnText {
			get { return this.FriendBtnTextProperty.GetValue();}
			set { this.FriendBtnTextProperty.SetValue(value);}
		}

		/// <summary>
		/// Orders static classes by the matching character's TotalLifeTime, in ascending order.
		/// </summary>
		private class CharacterComparer :IComparer<CharacterClass>
		{
			List<CharacterPublicInfoHolder> characters;
			
			public CharacterComparer(List<CharacterPublicInfoHolder> info)
			{
				characters = info;
			}

			public int Compare(CharacterClass c1, CharacterClass c2)
			{
			    // If either class is non-playable, the pair compares as equal.
			    if (!c1.Playable || !c2.Playable)
			    {
                    return 0;
			    }

                CharacterPublicInfoHolder pi1 = characters.Find(info => info.ClassId == c1.Id);
				CharacterPublicInfoHolder pi2 = characters.Find(info => info.ClassId == c2.Id);

				return pi1.TotalLifeTime.CompareTo(pi2.TotalLifeTime);	
			}
		}
    }
}
