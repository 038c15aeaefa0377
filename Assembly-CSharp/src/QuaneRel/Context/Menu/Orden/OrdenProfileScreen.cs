/*
 * Presents one guild's profile for binding: name, total XP, logo, five member slots and which of
 * the edit, delete, leave and join buttons show. UpdateInfo stores the guild, sets the texts and
 * button flags from the player's guild and admin state, and fills the slots; UpdateAll and
 * UpdateTextInfos then reuse the stored guild. Leave and Delete open a confirmation dialog whose
 * callback sends the request. Join sends its request at once and refreshes the player's own
 * profile from the response. Initialize gathers the five injected MemberContext slots into an
 * array and must run before any slot is filled; the attribute's error flag makes every reference
 * to this type a compile error.
 */
namespace QuaneRel.Context.Menu.Orden
{
    using EZData;
    using QuaneRel.Context.Menu.Orden.Members;
    using static QuaneRel.Db.Model.Entities.Guild;
    using Ninject;
    using UnityClient;

    [System.Obsolete("This class is obsolete. Use OrdenProfileContext instead.", true)]
    public class OrdenProfileScreen : EZData.Context, IInitializable
    {
        /// <summary>
        /// Slot count; it must match the five entries built in Initialize, or indexing members runs
        /// past the array.
        /// </summary>
        private const int GuildMemberMaxCount = 5;

        /// <summary>
        /// Null until Initialize runs; slot i on the screen is members[i], with Member1 at index 0.
        /// </summary>
        private MemberContext[] members;

        [Inject]
        public DialogPopup DialogPopup { get; set; }

        [Inject]
        public OrdenContext ordenContext { get; set; }

        private PublishedInfo _guild;

        private readonly INetworkManager _networkManager;

        private readonly IKernel _kernel;

        public OrdenProfileScreen(INetworkManager networkManager, IKernel kernel)
        {
            this._networkManager = networkManager;
            this._kernel = kernel;
        }

        /// <summary>
        /// Ninject calls this after injection for IInitializable types, so Member1 to Member5 are
        /// already set.
        /// </summary>
        public void Initialize()
        {
            members = new[] { Member1, Member2, Member3, Member4, Member5 };
        }

        /// <summary>
        /// Requires an earlier UpdateInfo, since both steps read the stored guild.
        /// </summary>
        public void UpdateAll()
        {
            UpdateMembers();
            UpdateTextInfos();
        }

        public void UpdateTextInfos()
        {
            // Throws if no guild has been stored yet; the values come straight from the last
            // UpdateInfo.
            Name = _guild.Name;
            TotalXP = _guild.XpSum;
            Logo = _guild.Flag;
        }

        public void UpdateMembers()
        {
            // Uses the player's admin flag alone to decide whether the slots get admin options.
            UpdateMembers(_networkManager.Client.MasterService.GuildService.Admin.IsAdmin);
        }

        public void UpdateGuild()
        {

        }

        public void UpdateInfo(PublishedInfo guild, bool myGuild = false)
        {
            // Stored first because the texts and the slot filling both read this field.
            _guild = guild;
            UpdateTextInfos();

            // All four flags are cleared first so none carry over from the guild shown before.
            EditVisible = false;
            LeaveVisible = false;
            JoinVisible = false;
            DeleteVisible = false;

            // Own guild as admin shows edit and delete, own guild otherwise shows leave, and
            // another guild shows join only when the player has no guild and that guild does not
            // require an invite.
            if (myGuild)
            {
                if (_networkManager.Client.MasterService.GuildService.Admin.IsAdmin)
                {
                    EditVisible = true;
                    DeleteVisible = true;
                }
                else
                {
                    LeaveVisible = true;
                }
            }
            else if (!_networkManager.Client.MasterService.GuildService.InGuild &&
                     _guild.Status != QuaneRel.Db.Model.Entities.Guild.JoinStatus.WithInvite)
            {
                JoinVisible = true;
            }

            // Slots get admin options only when this guild is the player's own and the player is
            // an admin.
            UpdateMembers(_networkManager.Client.MasterService.GuildService.Guild.Id == guild.Id &&
                          _networkManager.Client.MasterService.GuildService.Admin.IsAdmin);
        }

        /// <summary>
        /// Fills slots in order: listed members first, then for admins join requests and invites,
        /// then blank slots to the end. With 3 members, 1 request and 2 invites, slots 0-2 hold
        /// members, slot 3 the request and slot 4 the first invite, and the second invite is
        /// dropped.
        /// </summary>
        private void UpdateMembers(bool isAdmin)
        {
            int i = 0;

            if (_guild.Members != null)
            {
                foreach (QuaneRel.Db.Model.Entities.User.PublishedInfo member in _guild.Members)
                {
                    // Entries beyond the five slots are not shown.
                    if (i >= GuildMemberMaxCount) break;
                    members[i].Configure(member, isAdmin);
                    i++;
                }
            }

            // Only admins see pending join requests and outgoing invites; the extra Configure
            // flags mark which kind each slot holds.
            if (isAdmin)
            {
                foreach (QuaneRel.Db.Model.Entities.User.PublishedInfo member in _networkManager.Client.MasterService.GuildService.Admin.JoinRequests)
                {
                    // The same cap applies to each list, so requests and invites only take slots
                    // the members left free.
                    if (i >= GuildMemberMaxCount) break;
                    members[i].Configure(member, isAdmin, true);
                    i++;
                }

                foreach (QuaneRel.Db.Model.Entities.User.PublishedInfo member in _networkManager.Client.MasterService.GuildService.Admin.Invites)
                {
                    if (i >= GuildMemberMaxCount) break;
                    members[i].Configure(member, isAdmin, false, true);
                    i++;
                }
            }

            // free orden slots 
            for (; i < GuildMemberMaxCount; i++)
            {
                // Every slot not reached above is reset, e.g. a non-admin view of a guild with 2
                // members blanks slots 2 to 4.
                members[i].Configure(isAdmin);
            }
        }

        public void Leave()
        {
            // No request is sent here; LeaveConfirmed is handed to the dialog and sends the
            // request when the dialog invokes it.
            DialogPopup.Init(LeaveConfirmed, null, DialogPopup.ButtonColor.GREEN);
            DialogPopup.Show(Language.Get("CONFIRM_LEAVE_CLAN", "localization"));
        }

        private bool LeaveConfirmed()
        {
            // The handler fires on the server response; on success the orden context switches its
            // view with ShowOrdenProfileContexte, and a failure is only logged.
            _networkManager.Client.MasterService.GuildService.Leave().OnReceived += result =>
            {
                if (result.Result)
                {
                    ordenContext.ShowOrdenProfileContexte();
                }
                else
                {
                    UnityEngine.Debug.LogError("Could't leave orden");
                }
            };
            return true;
        }

        public void Delete()
        {
            // As with Leave, the request waits until the dialog invokes DeleteConfirmed.
            DialogPopup.Init(DeleteConfirmed, null, DialogPopup.ButtonColor.GREEN);
            DialogPopup.Show(Language.Get("ORDEN_SURE_TO_LEAVE_GUILD_DESTOY", "localization"));
        }

        private bool DeleteConfirmed()
        {
            // On a successful response the orden context switches its view with
            // ShowOrdenProfileContexte; a failure is only logged.
            _networkManager.Client.MasterService.GuildService.Leave().OnReceived += result =>
            {
                if (result.Result)
                {
                    ordenContext.ShowOrdenProfileContexte();
                }
                else
                {
                    UnityEngine.Debug.LogError("Could't delete orden");
                }
            };
            return true;
        }

        public void Join()
        {
            UnityEngine.Debug.LogError("join");
            // Joins by guild name, not by id.
            _networkManager.Client.MasterService.GuildService.Join(_guild.Name).OnReceived += result =>
            {
                // Only HasResult is checked; a failed join only logs.
                if (result.HasResult)
                {
                    // The response is applied to the orden context's MyOrdenProfile as the
                    // player's own guild, not to this screen; its UpdateMembers then refills the
                    // slots using the player's admin flag.
                    this.ordenContext.MyOrdenProfile.UpdateInfo(result.Result.Guild, true);
                    this.ordenContext.MyOrdenProfile.UpdateMembers();
                }
                else
                {
                    UnityEngine.Debug.LogError("can't join guild");
                }
            };
        }

        public void Edit()
        {
            ordenContext.ShowEditOrdenProfileContexte();
        }


        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        private readonly Property<bool> _privateEditVisibleProperty = new Property<bool>();

        private readonly Property<bool> _privateJoinVisibleProperty = new Property<bool>();

        private readonly Property<bool> _privateLeaveVisibleProperty = new Property<bool>();

        private readonly Property<bool> _privateDeleteVisibleProperty = new Property<bool>();

        private readonly Property<string> _privateJoinStatusProperty = new Property<string>();

        private readonly Property<string> _privateNameProperty = new Property<string>();

        private readonly Property<string> _privateLogoProperty = new Property<string>();

        private readonly Property<int> _privateTotalXPProperty = new Property<int>();

        /// <summary>
        /// Each member slot is an injected MemberContext held in a property so bindings can reach
        /// it; Initialize collects them into members.
        /// </summary>
        private readonly Property<MemberContext> _privateMember1Property = new Property<MemberContext>();

        private readonly Property<MemberContext> _privateMember2Property = new Property<MemberContext>();

        private readonly Property<MemberContext> _privateMember3Property = new Property<MemberContext>();

        private readonly Property<MemberContext> _privateMember4Property = new Property<MemberContext>();

        private readonly Property<MemberContext> _privateMember5Property = new Property<MemberContext>();

        public Property<bool> VisibleProperty => _privateVisibleProperty;

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value, false); }
        }

        public Property<bool> EditVisibleProperty => _privateEditVisibleProperty;

        public bool EditVisible
        {
            get { return EditVisibleProperty.GetValue(); }
            set { EditVisibleProperty.SetValue(value, false); }
        }

        public Property<bool> JoinVisibleProperty => _privateJoinVisibleProperty;

        public bool JoinVisible
        {
            get { return JoinVisibleProperty.GetValue(); }
            set { JoinVisibleProperty.SetValue(value, false); }
        }

        public Property<bool> LeaveVisibleProperty => _privateLeaveVisibleProperty;

        public bool LeaveVisible
        {
            get { return LeaveVisibleProperty.GetValue(); }
            set { LeaveVisibleProperty.SetValue(value, false); }
        }

        public Property<bool> DeleteVisibleProperty => _privateDeleteVisibleProperty;

        public bool DeleteVisible
        {
            get { return DeleteVisibleProperty.GetValue(); }
            set { DeleteVisibleProperty.SetValue(value, false); }
        }

        public Property<string> JoinStatusProperty => _privateJoinStatusProperty;

        public string JoinStatus
        {
            get { return JoinStatusProperty.GetValue(); }
            set { JoinStatusProperty.SetValue(value, false); }
        }

        public Property<string> NameProperty => _privateNameProperty;

        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value, false); }
        }

        public Property<string> LogoProperty => _privateLogoProperty;

        public string Logo
        {
            get { return LogoProperty.GetValue(); }
            set { LogoProperty.SetValue(value, false); }
        }

        public Property<int> TotalXPProperty => _privateTotalXPProperty;

        public int TotalXP
        {
            get { return TotalXPProperty.GetValue(); }
            set { TotalXPProperty.SetValue(value, false); }
        }

        public Property<MemberContext> Member1Property => _privateMember1Property;

        [Inject]
        public MemberContext Member1
        {
            get { return Member1Property.GetValue(); }
            set { Member1Property.SetValue(value, false); }
        }

        public Property<MemberContext> Member2Property => _privateMember2Property;

        [Inject]
        public MemberContext Member2
        {
            get { return Member2Property.GetValue(); }
            set { Member2Property.SetValue(value, false); }
        }

        public Property<MemberContext> Member3Property => _privateMember3Property;

        [Inject]
        public MemberContext Member3
        {
            get { return Member3Property.GetValue(); }
            set { Member3Property.SetValue(value, false); }
        }

        public Property<MemberContext> Member4Property => _privateMember4Property;

        [Inject]
        public MemberContext Member4
        {
            get { return Member4Property.GetValue(); }
            set { Member4Property.SetValue(value, false); }
        }

        public Property<MemberContext> Member5Property => _privateMember5Property;

        [Inject]
        public MemberContext Member5
        {
            get { return Member5Property.GetValue(); }
            set { Member5Property.SetValue(value, false); }
        }
    }
}
