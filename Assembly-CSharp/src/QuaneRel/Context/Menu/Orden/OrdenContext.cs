/*
 * Coordinates a set of guild screens, all supplied by injection: create, own profile, another
 * guild's profile, edit, leaderboard, guild search, user profile and user search. Navigation uses
 * eight private flags. Each Show method makes its target screen visible directly and turns on only
 * that screen's flag, then UpdateVisibility hides every screen whose flag is false. A change of
 * the bound Active value shows or hides the whole context and, on show, refreshes the own guild.
 * InviteUser sends an invite request and returns to the profile screen when the reply arrives.
 */
using EZData;
using QuaneRel.Context.Menu.Orden;
using QuaneRel.Contexts.UserProfile.Search;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Operations.Master;
using QuaneRel.Profiles.Users;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Context.Menu.Orden
{
    [System.Obsolete("This class is obsolete. Use OrdenProfileContext instead.", true)]
    public class OrdenContext : EZData.Context, IInitializable, System.IDisposable, IAnyProfileContextHolder
    {
        private readonly INetworkManager _networkManager;

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<bool> _privateActiveProperty = new Property<bool>();
        private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();

        /// <summary>
        /// Subscribes to Active changes here; Dispose removes the subscription.
        /// </summary>
        public OrdenContext(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            ActiveProperty.OnChange += activeProperty_OnChange;
        }

        /// <summary>
        /// Showing refreshes the own guild through MyOrdenProfile.UpdateGuild; hiding only clears
        /// Visible.
        /// </summary>
        private void activeProperty_OnChange()
        {
            if (Active)
            {
                Visible = true;
                MyOrdenProfile.UpdateGuild();
            }
            else
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Returns the Members array held by the guild service's current Guild, without making a
        /// request.
        /// </summary>
        private PublishedInfo[] GetCharactersList()
        {
            return _networkManager.Client.MasterService.GuildService.Guild.Members;
        }

        #region IInitializable

        /// <summary>
        /// Each Show method leaves exactly one of these true, the one for the screen it shows.
        /// UpdateVisibility and BackBtn read them, and OpenAnyUserProfileData leaves them
        /// untouched.
        /// </summary>
        private bool CreateOrdenProfileContextVisible;
        private bool OrdenProfileContextVisible;
        private bool EditOrdenProfileContextVisible;
        private bool LeaderboardsVisible;
        private bool SearchOrdenVisible;
        private bool AnyProfileContextVisible;
        private bool SearchUserVisible;
        private bool AnyUserProfileContextVisible;

        /// <summary>
        /// Each screen is held in an EZData VariableContext the view can bind into, and the
        /// [Inject] setter stores the injected instance there.
        /// </summary>
        public readonly VariableContext<CreateOrdenContext> CreateOrdenEzVariableContext =
            new VariableContext<CreateOrdenContext>(null);

        [Inject]
        public CreateOrdenContext CreateOrden
        {
            get => CreateOrdenEzVariableContext.Value;
            set => CreateOrdenEzVariableContext.Value = value;
        }

        public readonly VariableContext<OrdenProfileScreen> MyOrdenProfileEzVariableContext =
            new VariableContext<OrdenProfileScreen>(null);

        [Inject]
        public OrdenProfileScreen MyOrdenProfile
        {
            get => MyOrdenProfileEzVariableContext.Value;
            set => MyOrdenProfileEzVariableContext.Value = value;
        }

        public readonly VariableContext<OrdenProfileScreen> AnotherOrdenProfileEzVariableContext =
            new VariableContext<OrdenProfileScreen>(null);

        [Inject]
        public OrdenProfileScreen AnotherOrdenProfile
        {
            get => AnotherOrdenProfileEzVariableContext.Value;
            set => AnotherOrdenProfileEzVariableContext.Value = value;
        }

        /// <summary>
        /// EditOrden is held in a plain Property rather than a VariableContext.
        /// </summary>
        private readonly Property<EditOrdenContext> _privateEditOrdenProperty = new Property<EditOrdenContext>();
        public Property<EditOrdenContext> EditOrdenProperty => _privateEditOrdenProperty;

        [Inject]
        public EditOrdenContext EditOrden
        {
            get => EditOrdenProperty.GetValue();
            set => EditOrdenProperty.SetValue(value, rebroadcast: false);
        }

        public readonly VariableContext<OrdenLeaderbord> LeaderbordEzVariableContext =
            new VariableContext<OrdenLeaderbord>(null);

        [Inject]
        public OrdenLeaderbord Leaderbord
        {
            get => LeaderbordEzVariableContext.Value;
            set => LeaderbordEzVariableContext.Value = value;
        }

        public readonly VariableContext<SearchOrdenContext> SearchOrdenEzVariableContext =
            new VariableContext<SearchOrdenContext>(null);

        [Inject]
        public SearchOrdenContext SearchOrden
        {
            get => SearchOrdenEzVariableContext.Value;
            set => SearchOrdenEzVariableContext.Value = value;
        }

        [Inject]
        public UserProfileContext UserProfileContext { get; set; }

        [Inject]
        public SearchContext SearchUser { get; set; }

        public void Initialize()
        {
        }

        /// <summary>
        /// An accepted invite and a rejected invite both refresh the own guild's data.
        /// </summary>
        private void guild_OnInviteAccepted(PublishedInfo user)
        {
            Debug.LogError("OnInviteAccepted : " + user.Nickname);
            MyOrdenProfile.UpdateGuild();
        }

        private void guild_OnInviteRejected(PublishedInfo user)
        {
            Debug.LogError("OnInviteRejected : " + user.Nickname);
            MyOrdenProfile.UpdateGuild();
        }

        private void guild_OnAnyLeavedGuild(PublishedInfo user)
        {
            Debug.LogError("guild_OnAnyLeavedGuild : " + user.Nickname);
        }

        private void guild_OnEnteredGuild(QuaneRel.Db.Model.Entities.Guild.PublishedInfo obj)
        {
            Debug.LogError("entered to guild");
        }

        /// <summary>
        /// Leaving the guild switches to the edit screen.
        /// </summary>
        private void guild_OnLeavedGuild(QuaneRel.Db.Model.Entities.Guild.PublishedInfo info)
        {
            Debug.LogError("leave guild");
            ShowEditOrdenProfileContexte();
        }


        /// <summary>
        /// Shows the user profile with its invite control and hides the other seven screens
        /// directly, without touching the flags.
        /// </summary>
        public void OpenAnyUserProfileData(PublishedInfo userPublishedInfo)
        {
            UserProfileContext.SetUser(userPublishedInfo);
            UserProfileContext.Visible = true;
            CreateOrden.Visible = false;
            MyOrdenProfile.Visible = false;
            EditOrden.Visible = false;
            SearchOrden.Visible = false;
            AnotherOrdenProfile.Visible = false;
            Leaderbord.Visible = false;
            SearchUser.Visible = false;
            UserProfileContext.InviteVisible = true;
        }

        /// <summary>
        /// This method only hides screens. A screen whose flag is false is set invisible, and one
        /// whose flag is true is left as it is, so callers must make their target visible
        /// themselves.
        /// </summary>
        private void UpdateVisibility()
        {
            if (!CreateOrdenProfileContextVisible)
            {
                CreateOrden.Visible = CreateOrdenProfileContextVisible;
            }

            if (!OrdenProfileContextVisible)
            {
                MyOrdenProfile.Visible = OrdenProfileContextVisible;
            }

            if (!EditOrdenProfileContextVisible)
            {
                EditOrden.Visible = EditOrdenProfileContextVisible;
            }

            if (!SearchOrdenVisible)
            {
                SearchOrden.Visible = SearchOrdenVisible;
            }

            if (!AnyProfileContextVisible)
            {
                AnotherOrdenProfile.Visible = AnyProfileContextVisible;
            }

            if (!LeaderboardsVisible)
            {
                Leaderbord.Visible = LeaderboardsVisible;
            }

            if (!AnyUserProfileContextVisible)
            {
                UserProfileContext.Visible = AnyUserProfileContextVisible;
            }

            if (!SearchUserVisible)
            {
                SearchUser.Visible = SearchUserVisible;
            }
        }

        /// <summary>
        /// This pattern is shared by every Show method below: show the target, set the flags, then
        /// let UpdateVisibility hide all other screens.
        /// </summary>
        public void ShowEditOrdenProfileContexte()
        {
            EditOrden.Visible = true;
            EditOrdenProfileContextVisible = true;
            LeaderboardsVisible = false;
            SearchOrdenVisible = false;
            AnyProfileContextVisible = false;
            OrdenProfileContextVisible = false;
            CreateOrdenProfileContextVisible = false;
            SearchUserVisible = false;
            AnyUserProfileContextVisible = false;
            UpdateVisibility();
        }

        public void ShowOrdenProfileContexte()
        {
            // InGuild picks the screen. In a guild the own profile shows and create hides;
            // otherwise it is the reverse. Both flags follow the same test, so UpdateVisibility
            // agrees with it.
            CreateOrden.Visible = !_networkManager.Client.MasterService.GuildService.InGuild;
            MyOrdenProfile.Visible = _networkManager.Client.MasterService.GuildService.InGuild;
            OrdenProfileContextVisible = _networkManager.Client.MasterService.GuildService.InGuild;
            CreateOrdenProfileContextVisible = !_networkManager.Client.MasterService.GuildService.InGuild;
            LeaderboardsVisible = false;
            SearchOrdenVisible = false;
            AnyProfileContextVisible = false;
            EditOrdenProfileContextVisible = false;
            SearchUserVisible = false;
            AnyUserProfileContextVisible = false;
            UpdateVisibility();
        }

        public void ShowLeaderboards()
        {
            Leaderbord.Visible = true;
            OrdenProfileContextVisible = false;
            CreateOrdenProfileContextVisible = false;
            LeaderboardsVisible = true;
            SearchOrdenVisible = false;
            AnyProfileContextVisible = false;
            EditOrdenProfileContextVisible = false;
            SearchUserVisible = false;
            AnyUserProfileContextVisible = false;
            // The leaderboard starts loading before the other screens are hidden.
            Leaderbord.Load();
            UpdateVisibility();
        }

        public void ShowSearchOrden()
        {
            SearchOrden.Visible = true;
            CreateOrdenProfileContextVisible = false;
            OrdenProfileContextVisible = false;
            LeaderboardsVisible = false;
            SearchOrdenVisible = true;
            AnyProfileContextVisible = false;
            EditOrdenProfileContextVisible = false;
            SearchUserVisible = false;
            AnyUserProfileContextVisible = false;
            UpdateVisibility();
        }

        public void ShowAnyOrdenProfile()
        {
            AnotherOrdenProfile.Visible = true;
            CreateOrdenProfileContextVisible = false;
            OrdenProfileContextVisible = false;
            LeaderboardsVisible = false;
            SearchOrdenVisible = false;
            AnyProfileContextVisible = true;
            EditOrdenProfileContextVisible = false;
            SearchUserVisible = false;
            AnyUserProfileContextVisible = false;
            UpdateVisibility();
        }

        public void ShowUserSearch()
        {
            SearchUser.Visible = true;
            CreateOrdenProfileContextVisible = false;
            OrdenProfileContextVisible = false;
            LeaderboardsVisible = false;
            SearchOrdenVisible = false;
            AnyProfileContextVisible = false;
            EditOrdenProfileContextVisible = false;
            SearchUserVisible = true;
            AnyUserProfileContextVisible = false;
            UpdateVisibility();
        }

        /// <summary>
        /// Shows the leaderboard or user search again if its flag is set, then hides every screen
        /// whose flag is false. A user profile opened through OpenAnyUserProfileData closes here,
        /// because its flag is never set true.
        /// </summary>
        public void BackBtn()
        {
            if (LeaderboardsVisible)
            {
                Leaderbord.Visible = LeaderboardsVisible;
            }

            if (SearchUserVisible)
            {
                SearchUser.Visible = SearchUserVisible;
            }

            UpdateVisibility();
        }

        /// <summary>
        /// Sends the invite through the guild admin service. The reply refreshes the guild only
        /// when it has a non-null result marked Success and otherwise logs with the guild Id; in
        /// both cases it returns to the profile screen.
        /// </summary>
        public void InviteUser(string username)
        {
            Debug.LogError($"Invite user {username}");
            _networkManager.Client.MasterService.GuildService.Admin.InviteOrAcceptJoin(username).OnReceived += res =>
            {
                if (res.HasResult && res.Result != null && res.Result.Success)
                {
                    MyOrdenProfile.UpdateGuild();
                }
                else
                {
                    // Guild.Id is read when the reply arrives, so a current Guild must exist at
                    // that point.
                    Logger.Log(Logger.Level.Error, $"OrdenContext -> InviteUser, Guild {_networkManager.Client.MasterService.GuildService.Guild.Id}, cannot invite user {username} failed (E4401)");
                }
                
                ShowOrdenProfileContexte();
            };
        }

        #endregion

        #region GenCode

        /// <summary>
        /// Active is private, so outside code changes it only through the bound ActiveProperty, and
        /// those changes reach activeProperty_OnChange through the constructor's subscription.
        /// </summary>
        public Property<bool> VisibleProperty => _privateVisibleProperty;

        public bool Visible
        {
            get => VisibleProperty.GetValue();
            set => VisibleProperty.SetValue(value, rebroadcast: false);
        }

        public Property<bool> ActiveProperty => _privateActiveProperty;

        private bool Active
        {
            get => ActiveProperty.GetValue();
            set => ActiveProperty.SetValue(value, rebroadcast: false);
        }

        public Property<Vector3> PositionProperty => _privatePositionProperty;

        public Vector3 Position
        {
            get => PositionProperty.GetValue();
            set => PositionProperty.SetValue(value, rebroadcast: false);
        }

        #endregion

        /// <summary>
        /// Removes the Active subscription and detaches the guild and invite handlers from the
        /// guild service and its admin.
        /// </summary>
        public void Dispose()
        {
            ActiveProperty.OnChange -= activeProperty_OnChange;
            _networkManager.Client.MasterService.GuildService.OnEnteredGuild -= guild_OnEnteredGuild;
            _networkManager.Client.MasterService.GuildService.OnLeavedGuild -= guild_OnLeavedGuild;
            _networkManager.Client.MasterService.GuildService.Admin.OnInviteAccepted -= guild_OnInviteAccepted;
            _networkManager.Client.MasterService.GuildService.Admin.OnInviteRejected -= guild_OnInviteRejected;
        }
    }
}
