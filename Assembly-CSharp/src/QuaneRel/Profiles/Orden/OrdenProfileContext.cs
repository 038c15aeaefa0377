/*
 * Drives a clan profile screen. It exposes bindable properties for the title, score, join status,
 * signature, member count, league, badge, button visibility and button texts, plus a member list
 * that a loader fills. SetGuild stores the guild and rebuilds the screen through ReloadUI, which
 * works out the admin and member flags, then the join buttons, then the header text, and finally
 * the table through ReloadTableUI. The constructor subscribes to guild-service events and
 * event-manager streams. Most of those handlers act only while Visible is true, refetching guild
 * info and passing the result back through SetGuild or SetTable. Dispose releases the streams, the
 * report timer and the service handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UniRx;
using UnityClient;
using EZData;
using Ninject;
using SimpleLogger;
using QuaneRel.Client.Guild;
using QuaneRel.Context.Common;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using QuaneRel.UI.Menu.Leagues;
using static QuaneRel.UI.Menu.Leagues.LeagueProgress;
using QuaneRel.UI.Menu.Tables;
using QuaneRel.Utils;
using QuaneRel.Socials;
using static QuaneRel.Db.Model.Entities.Guild;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

namespace QuaneRel.Profiles.Orden
{
	public class OrdenProfileContext : IDisposable
	{
		/// <summary>
		/// Ninject fills these properties after the constructor runs, so they are null inside the
		/// constructor and are used only by later calls.
		/// </summary>
		[Inject]
		public StatContext StatContext { get; set; }
		[Inject]
		public DialogPopup DialogPopup { get; set; }
		[Inject]
		public UnityClient.UI.IWindowsHandler WindowsHandler { get; set; }
		[Inject]
		public LeagueContext LeagueBoard { get; set;  }

		/// <summary>
		/// Keeps the services, gives the loader the shared Items collection and subscribes to guild
		/// events. Each stream subscription goes into _disposables so that Dispose can release it.
		/// </summary>
		public OrdenProfileContext(
			INetworkManager networkManager,
			GuildMembersLoader membersLoader,
			OrdenEventManager ordenEventManager,
			OrdenMemberManager ordenMemberManager,
			GCManager gcManager)
		{
			_networkManager = networkManager;
			_membersLoader = membersLoader;
			_ordenEventManager = ordenEventManager;
			_ordenMemberManager = ordenMemberManager;
			_gcManager = gcManager;
		
			// The loader gets the same collection the view exposes as Items, and ReloadTableUI
			// clears it before each load.
			_membersLoader.Configure(Items);
			this.Subscribe();

			this.VisibleProperty.OnChange += visibleProperty_OnChange;

			_ordenEventManager.User_RequestSentResponse.Subscribe(new Action<PublishedInfo>(this.OnRequestChanged)).AddTo(this._disposables);
			_ordenEventManager.User_CancelJoinResponse.Subscribe(delegate(PublishedInfo __)
  				{
 					// OnRequestChanged ignores its argument, so the cancel response passes a
 					// default guild.
 					this.OnRequestChanged(default(PublishedInfo));
 				}).AddTo(this._disposables);
			_ordenEventManager.GuildDataReinitialized.Subscribe(new Action<PublishedInfo>(this.OnGuildDataReinitialized)).AddTo(this._disposables);
		}

		#region VARIABLES

		/// <summary>
		/// The guild currently shown. SetGuild and SetTable replace it, and the actions and most
		/// handlers read its Id, Name, Status, Members and Signature.
		/// </summary>
		private PublishedInfo _guild;
		private readonly GuildMembersLoader _membersLoader;
		private readonly INetworkManager _networkManager;
		private readonly OrdenEventManager _ordenEventManager;
		private readonly OrdenMemberManager _ordenMemberManager;
		private readonly GCManager _gcManager;
		private readonly Collection<UserCellContext> _privateItemsInfos = new Collection<UserCellContext>();
		/// <summary>
		/// The timer that closes the abuse-report result popup. The popup's own close callback sets
		/// this to null, and the timer callback checks for that null.
		/// </summary>
		private IDisposable _hideReportResultDisposable;
		private FooterGridLayoutGroup _grid;
		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		/// <summary>
		/// Decides whether ReloadTableUI asks the loader for members. SetGuild sets it, and
		/// SetTable leaves it as it was.
		/// </summary>
		private bool _useTable = true;

		#endregion

		#region Properties

		public Collection<UserCellContext> Items
		{
			get { return _privateItemsInfos; }
		}

		#region Visible

		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		public Property<bool> VisibleProperty {
			get { return this._privateVisibleProperty; }
		}
		
		public bool Visible {
			get { return this.VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value); }
		}

		#endregion

		#region IsAdmin

		private readonly Property<bool> _privateIsAdminProperty = new Property<bool>();
		public Property<bool> IsAdminProperty {
			get { return this._privateIsAdminProperty; }
		}
 		
		public bool IsAdmin {
			get { return this.IsAdminProperty.GetValue(); }
			set { IsAdminProperty.SetValue(value); }
		}

		#endregion

		#region IsMember

		private readonly Property<bool> _privateIsMemberProperty = new Property<bool>();
		public Property<bool> IsMemberProperty {
			get { return this._privateIsMemberProperty; }
		}
 		
		public bool IsMember {
			get { return this.IsMemberProperty.GetValue(); }
			set { IsMemberProperty.SetValue(value); }
		}

		#endregion

		#region LeaveVisible

		private readonly Property<bool> _privateLeaveVisibleProperty = new Property<bool>();
		public Property<bool> LeaveVisibleProperty {
			get { return this._privateLeaveVisibleProperty; }
		}
 		
		public bool LeaveVisible {
			get { return this.LeaveVisibleProperty.GetValue(); }
			set { LeaveVisibleProperty.SetValue(value); }
		}

		#endregion

		#region Title

		private readonly Property<string> _privateTitleProperty = new Property<string>();
		public Property<string> TitleProperty {
			get { return this._privateTitleProperty; }
		}
		
		public string Title {
			get { return this.TitleProperty.GetValue(); }
			set { TitleProperty.SetValue(value); }
		}

		#endregion

		#region Score

		private readonly Property<string> _privateScoreProperty = new Property<string>();
		public Property<string> ScoreProperty {
			get { return this._privateScoreProperty; }
		}
 
		public string Score {
			get { return this.ScoreProperty.GetValue(); }
			set { ScoreProperty.SetValue(value); }
		}

		#endregion

		#region Badge

		/// <summary>
		/// Holds the badge as a nested bindable context. The Badge property reads and writes its
		/// Value.
		/// </summary>
		public readonly VariableContext<CustomBadgeContext> BadgeEzVariableContext = new VariableContext<CustomBadgeContext>();
        
		public CustomBadgeContext Badge {
            get { return BadgeEzVariableContext.Value; }
            set { BadgeEzVariableContext.Value = value; }
        }
        
		#endregion

		#region MembersCount

		private readonly Property<string> _privateMembersCountProperty = new Property<string>();
		public Property<string> MembersCountProperty {
			get { return this._privateMembersCountProperty; }
		}
		
		public string MembersCount {
			get { return this.MembersCountProperty.GetValue(); }
			set { MembersCountProperty.SetValue(value); }
		}

		#endregion

		#region Status

		private readonly Property<string> _privateStatusProperty = new Property<string>();
		public Property<string> StatusProperty {
			get { return this._privateStatusProperty; }
		}
 		
		public string Status {
			get { return this.StatusProperty.GetValue(); }
			set { StatusProperty.SetValue(value); }
		}

		#endregion

		#region Signature

		private readonly Property<string> _privateSignatureProperty = new Property<string>();

		public Property<string> SignatureProperty
		{
			get { return this._privateSignatureProperty; }
		}

		public string Signature
		{
			get { return this.SignatureProperty.GetValue(); }
			set
			{
				SignatureProperty.SetValue(value);
				// An empty or null signature hides the signature area. A whitespace-only value
				// such as " " still counts as visible.
				SignatureVisible = (value != null) && (value.Length > 0);
			}
		}

		#endregion

		#region SignatureVisible

		private readonly Property<bool> _privateSignatureVisibleProperty = new Property<bool>();
		
		public Property<bool> SignatureVisibleProperty {
			get { return this._privateSignatureVisibleProperty; }
		}
		
		public bool SignatureVisible {
			get { return this.SignatureVisibleProperty.GetValue(); }
			set { SignatureVisibleProperty.SetValue(value); }
		}

		#endregion

		#region JoinVisible

		private readonly Property<bool> _privateJoinVisibleProperty = new Property<bool>();
		public Property<bool> JoinVisibleProperty {
			get { return this._privateJoinVisibleProperty; }
		}

		public bool JoinVisible {
			get { return this.JoinVisibleProperty.GetValue(); }
			set { JoinVisibleProperty.SetValue(value); }
		}

		#endregion

		#region CancelJoinVisible

		private readonly Property<bool> _privateCancelJoinVisibleProperty = new Property<bool>();
		
		public Property<bool> CancelJoinVisibleProperty {
			get { return this._privateCancelJoinVisibleProperty; }
		}

		public bool CancelJoinVisible {
			get { return this.CancelJoinVisibleProperty.GetValue(); }
			set { CancelJoinVisibleProperty.SetValue(value); }
		}

		#endregion

		#region JoinText

		private readonly Property<string> _privateJoinTextProperty = new Property<string>();
		public Property<string> JoinTextProperty {
			get { return this._privateJoinTextProperty; }
		}

		public string JoinText {
			get { return this.JoinTextProperty.GetValue(); }
			set { JoinTextProperty.SetValue(value); }
		}

		#endregion

		#region CancelJoinText

		private readonly Property<string> _privateCancelJoinTextProperty = new Property<string>();
		public Property<string> CancelJoinTextProperty {
			get { return this._privateCancelJoinTextProperty; }
		}

		public string CancelJoinText {
			get { return this.CancelJoinTextProperty.GetValue(); }
			set { CancelJoinTextProperty.SetValue(value); }
		}

		#endregion

		#region LeaveText

		private readonly Property<string> _privateLeaveTextProperty = new Property<string>();
		
		public Property<string> LeaveTextProperty
		{
			get { return this._privateLeaveTextProperty; }
		}

		public string LeaveText
		{
			get { return this.LeaveTextProperty.GetValue(); }
			set { LeaveTextProperty.SetValue(value); }
		}

		#endregion

		#region League

		public readonly VariableContext<LeagueInfo> LeagueEzVariableContext = new VariableContext<LeagueInfo>();

		public LeagueInfo League {
			get { return LeagueEzVariableContext.Value; }
			set { LeagueEzVariableContext.Value = value; }
		}

		#endregion
		
		/// <summary>
		/// Looks the grid up by scene object name on first use and caches it. The lookup runs again
		/// while the cached value is null.
		/// </summary>
		private FooterGridLayoutGroup Grid {
			get {
				if (this._grid == null) {
					this._grid = UnityEngine.GameObject.Find("#OrdenProfileGrid").GetComponent<FooterGridLayoutGroup>();
				}
				return this._grid;
			}
		}
		
		#endregion

		#region Public methods
		
		#region Change signature

		/// <summary>
		/// Trims the edited signature, then checks it. Rejected text is not sent: the popup's OK
		/// restores the guild's stored signature, trimmed. Accepted text goes to the server, and
		/// the result is only logged, so the stored guild keeps its old Signature.
		/// </summary>
		public void ChangeSignature() {
			Signature = Signature == null ? string.Empty : Signature.Trim();
			
			// A false result from Check means the text was rejected.
			if (!ProfanityScript.Instance.Check(Signature)) {
				DialogPopup.Init(() => {
					Signature = _guild.Signature == null ? string.Empty : _guild.Signature.Trim();
					return true;
				});
				DialogPopup.Show(Language.Get("SIGNATURE_IS_TOO_OBSCENCE", "localization"), true,
				                 null, null);
				return;
			}
			
			_networkManager.Client.MasterService.GuildService.Admin.SetSignature(Signature)
				.OnReceived += res =>
				{
					if (res.HasResult && res.Result)
					{
						Logger.Log("Signature changed successfull");
					}
					else
					{
						Logger.Log("Change signature failed");
					}
				};
		}

		#endregion
		
		#region Joining

		/// <summary>
		/// The member manager gets the guild name, while the log line records the Id.
		/// </summary>
		public void Join() {
			Logger.Log<OrdenProfileContext>("try to join guild " + _guild.Id);
			_ordenMemberManager.Join(_guild.Name);
		}

		public void CancelJoin() {
			_ordenMemberManager.CancelJoin();
		}

		/// <summary>
		/// Records a "leave" UI event before asking the member manager to leave.
		/// </summary>
		public void Leave() {
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("leave");
			_ordenMemberManager.Leave();
		}

		#endregion
		
		#region League
		
		/// <summary>
		/// Opens the league window. If that board is searching by player, one switch moves it off
		/// the player search.
		/// </summary>
		public void ShowClanLeague() {
			WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.League);
			if (LeagueBoard.SearchType == SearchTypes.Player) {
				LeagueBoard.SwitchSearchType();
			}
		}

		#endregion
		
		#region Report abuse

		/// <summary>
		/// Shows a confirm popup. AbuseOk runs only when the user confirms.
		/// </summary>
		public void ReportAbuse() {
			DialogPopup.Init(AbuseOk, null, DialogPopup.ButtonColor.GREEN);
			DialogPopup.Show(Language.Get("NOTIFY_MODERATOR_ABOUT_CLAN", "localization"), false,
							 null, null);
		}
		
		#endregion

		#endregion

		#region Local methods
		
		#region Virtual methods

		/// <summary>
		/// Rebuilds every header field for the stored guild, then the table. The flags come first
		/// because LeaveVisible depends on IsMember and IsAdmin. IsMember compares this guild with
		/// the user's own guild, and IsAdmin compares its AdminId with the user's id.
		/// </summary>
		protected virtual void ReloadUI() {
			Logger.Log("Reload clan UI");

			// Outside any clan, the user is neither member nor admin and never sees Leave.
			if (!_networkManager.Client.MasterService.GuildService.InGuild) {
				IsMember = IsAdmin = false;
				UpdateJoinButtons();
				LeaveVisible = false;
			}
			else {
				IsAdmin = _guild.AdminId == _networkManager.Client.User.DbEntity.Id;
				IsMember = _guild.Id == _networkManager.Client.MasterService.GuildService.Guild.Id;
				UpdateJoinButtons();
				// Only members other than the admin see Leave. An admin sees it only when the
				// clan has exactly one member and no pending invites, where an invite list that
				// is null counts as empty.
				LeaveVisible = (IsMember && !IsAdmin)
					|| (IsAdmin && _guild.Members.Length == 1 && (_networkManager.Client.MasterService.GuildService.Admin.Invites == null
					|| _networkManager.Client.MasterService.GuildService.Admin.Invites.Count == 0));
			}

			// Uses fixed text for the two restricted modes. Any other JoinStatus shows "Anyone".
			Status = _guild.Status == JoinStatus.WithApproval ? 
				"With Approval" : (_guild.Status == JoinStatus.WithInvite ?
				"With Invite" : "Anyone");

			Title = _guild.Name;

			Signature = _guild.Signature;
			
			League = new LeagueInfo(_guild, _networkManager, 0);

			Badge = BadgeUtils.Instance.GetCustomBadgeContext(_guild, _networkManager);

			ReloadTableUI();
		}

		/// <summary>
		/// Called for a guild to display. With fillTable false, the header still updates, but
		/// ReloadTableUI empties Items and does not reload it. UpdateGuild and
		/// OnGuildDataReinitialized call this with the default true, which turns table filling back
		/// on.
		/// </summary>
		public void SetGuild(PublishedInfo guildInfo, bool fillTable = true) {
			Logger.Log("Set guild: " + guildInfo.Name);
			_guild = guildInfo;
			_membersLoader.Guild = guildInfo;
			_useTable = fillTable;
			ReloadUI();
		}

		/// <summary>
		/// Refreshes only the score, member count and member list. It leaves the header fields and
		/// _useTable as they were.
		/// </summary>
		private void SetTable(PublishedInfo guildInfo) {
			Logger.Log("Set table");
			_guild = guildInfo;
			_membersLoader.Guild = guildInfo;
			ReloadTableUI();
		}

		private void ReloadTableUI() {
			Logger.Log("Reload table UI. Fill table itself: " + _useTable);
			
			// The custom format keeps its literal spaces even where no digit fills a # slot. For
			// example, 4500 formats as "  4 500" and Trim gives "4 500", while 1234567 gives "1
			// 234 567". A zero sum would format to blanks only, so zero or less shows "0".
			Score = _guild.XpSum > 0 ? string.Format("{0:### ### ###}", _guild.XpSum).Trim() : "0";

			// Items is cleared even when _useTable is false, which leaves the list empty in that
			// mode.
			Items.Clear();
			// A null member array counts as zero members and triggers no load.
			if (_guild.Members != null) {
				MembersCount = string.Format("{0} of {1}", _guild.Members.Length,
				                             _networkManager.Client.StaticData.GuildMaxUsers);
				if (_useTable) {
					_membersLoader.LoadMemebrs();
				}
			}
			else {
				MembersCount = string.Format("{0} of {1}", 0,
				                             _networkManager.Client.StaticData.GuildMaxUsers);
			}
		}

		/// <summary>
		/// Sets Join and Cancel visibility and their texts. A null member array also counts as
		/// full. For example, with a limit of 30 and 30 members, both buttons are hidden, even when
		/// the user has a pending request there.
		/// </summary>
		private void UpdateJoinButtons() {
			bool privateGuild =	_guild.Status == JoinStatus.WithInvite;
			bool fillGuild = _guild.Members == null || _guild.Members.Length >= _networkManager.Client.StaticData.GuildMaxUsers;
			
			if (!_networkManager.Client.MasterService.GuildService.InGuild) {
				// Outside a clan, Join and Cancel exclude each other: Cancel shows only when the
				// pending request is for this guild, and Join shows otherwise.
				JoinVisible = _networkManager.Client.MasterService.GuildService.GuildJoinRequested.Id != _guild.Id
					&& !privateGuild && !fillGuild;
				CancelJoinVisible = _networkManager.Client.MasterService.GuildService.GuildJoinRequested.Id == _guild.Id
					&& !privateGuild && !fillGuild;
				// Guilds that need approval label the button as a request rather than a join.
				JoinText = _guild.Status == JoinStatus.WithApproval ? Language.Get("CLAN_CONTROL_REQUEST", "localization") :
					Language.Get("BTN_JOIN", "localization");
				CancelJoinText = Language.Get("CLAN_CONTROL_CANCEL_REQUEST", "localization");
			}
			else {
				// Inside a clan, only the Leave text is set here. ReloadUI decides whether Leave
				// is visible.
				JoinVisible = CancelJoinVisible = false;
				LeaveText = Language.Get("CLAN_CONTROL_LEAVE", "localization");
			}
		}

		/// <summary>
		/// Refetches the guild and refreshes only the table. An invalid or empty response is logged
		/// and the old data stays.
		/// </summary>
		private void UpdateTable() {
			Logger.Log("Update table");
			_networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(_guild.Id)
				.OnReceived += res => {
					if (!res.HasResult || !res.Result.IsValid) {
						Logger.Log<OrdenProfileContext>(Logger.Level.Error,
					                                    "cannot retrieve guild info " + _guild.Id + ", unknown error (E4201)");
						return;
					}

					SetTable(res.Result);
				};
		}

		/// <summary>
		/// Refetches the guild and rebuilds the whole screen through SetGuild. A failed response is
		/// ignored without a log.
		/// </summary>
		private void UpdateGuild() {
			_networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(_guild.Id)
				.OnReceived += res => {
					if (res.HasResult && res.Result.IsValid) {
						SetGuild(res.Result);
					}
				};
		}
		
		/// <summary>
		/// Each handler added here has a matching removal in Unsubscribe. Any new subscription
		/// needs both, or the service keeps calling this object after Dispose.
		/// </summary>
		private void Subscribe() {
			_networkManager.Client.MasterService.GuildService.Admin.OnInviteRejected += OnPendingChangedTable;
			_networkManager.Client.MasterService.GuildService.Admin.OnInviteCancelled += DeleteUserCell;
			_networkManager.Client.MasterService.GuildService.Admin.OnJoinRequested += OnPendingChangedTable;
			_networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestCancelled += OnPendingChangedTable;
			_networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestAccepted += OnMemberChangedTable;
			
			_networkManager.Client.MasterService.GuildService.OnMemberEntered += OnMemberChangedTable;
			_networkManager.Client.MasterService.GuildService.OnMemberLeaved += OnMemberLeft;
			
			_networkManager.Client.MasterService.GuildService.OnEnteredGuild += OnGuildEntered;
			_networkManager.Client.MasterService.GuildService.OnLeavedGuild += OnGuildLeft;
			
			_networkManager.Client.MasterService.GuildService.OnJoinRequestRejected += OnRequestChanged;
			_networkManager.Client.MasterService.GuildService.OnJoinRequestAccepted += OnRequestChanged;
		}

		/// <summary>
		/// Invite and request changes refresh the table only while the screen is visible and shows
		/// the user's own guild.
		/// </summary>
		private void OnPendingChangedTable(UserPublishedInfo user) {
			if (Visible && IsMember) {
				UpdateTable();
			}
		}
		
		private void OnMemberChangedTable(UserPublishedInfo user) {
			if (Visible && IsMember) {
				UpdateTable();
			}
		}

		private void OnMemberLeft(object sender, GuildService.MemberLeavedArgs e) {
			if (Visible && IsMember) {
				UpdateTable();
			}
		}

		/// <summary>
		/// Only the join buttons depend on a request change, and the argument is not used.
		/// </summary>
		private void OnRequestChanged(PublishedInfo info) {
			if (Visible) {
				UpdateJoinButtons();
			}
		}

		/// <summary>
		/// The join event and the achievement, reported at 100, are sent even when the screen is
		/// hidden. The achievement id is the bundle identifier plus a fixed suffix.
		/// </summary>
		private void OnGuildEntered(PublishedInfo info) {
			if (Visible) {
				UpdateJoinButtons();
			}

			FuseboxxManager.Instance.EventHadnler.RegisterJoinClan(_networkManager.Client.User.DbEntity);
			_gcManager.SubmitAchievement(UnityEngine.Application.bundleIdentifier + ".createorjoinclan", 100f);
		}

		/// <summary>
		/// If the user left the guild on screen, an admin is sent to their own user profile and
		/// anyone else gets a fresh copy of the guild. For another guild only the buttons change.
		/// IsAdmin here is the value from the last ReloadUI.
		/// </summary>
		private void OnGuildLeft(PublishedInfo info) {
			if (Visible) {
				if (_guild.Id == info.Id) {
					if (IsAdmin) {
						StatContext.ShowUserProfile();
					}
					else {
						UpdateGuild();
					}
				}
				else {
					UpdateJoinButtons();
				}
			}
		}

		/// <summary>
		/// Reuses the data that arrives with the event, without a refetch, when it is for the shown
		/// guild.
		/// </summary>
		private void OnGuildDataReinitialized(PublishedInfo result)
		{
			if (Visible)
			{
				if (_guild.Id == result.Id)
				{
					SetGuild(result);
				}
				else
				{
					UpdateJoinButtons();
				}
			}
		}

		/// <summary>
		/// Removes the cancelled user's cell locally, without refetching the guild.
		/// </summary>
		private void DeleteUserCell(UserPublishedInfo user) {
			if (Visible && IsMember) {
				Items.Remove(Items.Items.FirstOrDefault(x => x.Data.rawData.Id == user.Id));
			}
		}

		/// <summary>
		/// Asks the grid to scroll to the top after half a second, and does nothing if no grid was
		/// found.
		/// </summary>
		private void ScrollGridToTop() {
			if (Grid != null) {
				Grid.DelayedToTopFast(.5f);
			}
		}
		
		/// <summary>
		/// Mirrors Subscribe handler for handler.
		/// </summary>
		private void Unsubscribe() {
			_networkManager.Client.MasterService.GuildService.Admin.OnInviteRejected -= OnPendingChangedTable;
			_networkManager.Client.MasterService.GuildService.Admin.OnInviteCancelled -= DeleteUserCell;
			_networkManager.Client.MasterService.GuildService.Admin.OnJoinRequested -= OnPendingChangedTable;
			_networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestCancelled -= OnPendingChangedTable;
			_networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestAccepted -= OnMemberChangedTable;
			
			_networkManager.Client.MasterService.GuildService.OnMemberEntered -= OnMemberChangedTable;
			_networkManager.Client.MasterService.GuildService.OnMemberLeaved -= OnMemberLeft;
			
			_networkManager.Client.MasterService.GuildService.OnEnteredGuild -= OnGuildEntered;
			_networkManager.Client.MasterService.GuildService.OnLeavedGuild -= OnGuildLeft;
			
			_networkManager.Client.MasterService.GuildService.OnJoinRequestRejected -= OnRequestChanged;
			_networkManager.Client.MasterService.GuildService.OnJoinRequestAccepted -= OnRequestChanged;
		}

		/// <summary>
		/// Sends the report with the guild name and signature and shows a loading overlay.
		/// Returning true is this confirm callback's result. When the response arrives, the code
		/// waits ten frames, hides the overlay and shows a success or error popup. A timer then
		/// closes that popup after two seconds unless the user has closed it first.
		/// </summary>
		private bool AbuseOk() {
			_networkManager.Client.MasterService.SendModeratorFlagOnGuildProfile(_guild.Id,
					string.Format("name: {0}, signature: {1}", _guild.Name, _guild.Signature))
				.OnReceived += res => {
					Observable.TimerFrame(10).Subscribe(__ => {
						LoadingManager.singleton.SetLoading(false);
						// Closing the result popup by hand disposes the timer and clears the
						// field, so the timer cannot close a later popup.
						DialogPopup.Init(()=>
						{
							if (_hideReportResultDisposable != null)
							{
								_hideReportResultDisposable.Dispose();
								_hideReportResultDisposable = null;
							}
							return true;
						});
						if (res.HasResult && res.Result) {
							DialogPopup.Show(Language.Get("THANKS_FOR_ABUSE_REPORT", "localization"), true,
							                 null, null);
						}
						else
						{
							Logger.Log<OrdenProfileContext>("(E9003) SendModeratorFlagOnGuildProfile failed: HasResult = " + res.HasResult + ", Result = " + res.Result);
							DialogPopup.Show(
								string.Format(Language.Get("COMMON_TRANSACTION_ERROR", "localization"), "(E9003)"),
								true, null, null);
						}
						// Disposes any timer from an earlier report, so only the newest result
						// popup closes automatically.
						if (_hideReportResultDisposable != null)
						{
							_hideReportResultDisposable.Dispose();
						}

						_hideReportResultDisposable = Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ =>
						{
							// A null field means the user already closed this popup through its
							// callback.
							if (_hideReportResultDisposable != null)
							{
								DialogPopup.ClosePopup();
							}
						});
					});
				};
			// The overlay is turned on after the response callback is registered, and that
			// callback turns it off.
			LoadingManager.singleton.SetLoading(true);
			LoadingManager.singleton.SetInfo(Language.Get("LOADING_INFO_SUBMITTING", "localization"));
			return true;
		}

		#endregion

		#region IDisposable implementation
		
		/// <summary>
		/// Releases the visibility handler, the stream subscriptions, any pending report timer and
		/// the service event handlers. Clear on the CompositeDisposable disposes every subscription
		/// it holds.
		/// </summary>
		public void Dispose() {
			this.VisibleProperty.OnChange -= visibleProperty_OnChange;
			
			_disposables.Clear();
			if (_hideReportResultDisposable != null)
			{
				_hideReportResultDisposable.Dispose();
			}
			
			Unsubscribe();
		}

		#endregion

		#endregion

		#region Events

		/// <summary>
		/// Acts only when the screen becomes visible: it scrolls the list to the top, rechecks the
		/// user's own join request and sets the UI parameter for in-clan or no-clan. Hiding the
		/// screen does nothing.
		/// </summary>
		private void visibleProperty_OnChange() {
			if (Visible) {
				ScrollGridToTop();
				_ordenMemberManager.CheckMyRequest(false);
				if (_networkManager.Client.MasterService.GuildService.InGuild)
					FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Profile_tab_clan_inclan);
				else
					FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Profile_tab_clan_noclan);
			}
		}

		#endregion
	}
}
