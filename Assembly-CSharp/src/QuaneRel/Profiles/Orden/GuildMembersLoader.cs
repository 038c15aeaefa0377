/*
 * Builds the table cells for one guild's roster screen and adds them to a collection the caller
 * supplies. The caller must call Configure and set Guild before LoadMemebrs. That method sorts the
 * members and adds one numbered cell for each. Then, if the roster is not full, it may add cells
 * for pending join requests, outgoing invites or both, based on the local player's promotion level
 * in this guild. Requests and invites are filtered and de-duplicated, and each rejected entry is
 * logged. Dev builds keep rejected entries anyway and show an error dialog.
 */
using System.Collections.Generic;
using System.Linq;
using EZData;
using GuildInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;
using static QuaneRel.Db.Model.Entities.GuildPromotion;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.UI.Menu.Tables;
using SimpleLogger;
using UnityClient;
using UnityEngine;

namespace QuaneRel.Profiles.Orden
{
    public class GuildMembersLoader
    {
        private readonly INetworkManager _networkManager;

        private Collection<UserCellContext> _items;

        private bool? _isDev;

        /// <summary>
        /// Orders by XP, highest first. For example, XP 500 against 300 returns -1, so the 500
        /// entry comes first. When XP is tied and the ids differ, the guild admin goes first. Other
        /// ties return 0, and List.Sort gives no fixed order for those.
        /// </summary>
        private class MemberComparer: IComparer<PublishedInfo>
        {
            private int _adminID;

            public MemberComparer(int adminID)
            {
                _adminID = adminID;
            }

            public int Compare(PublishedInfo x, PublishedInfo y)
            {
                if (x.XP > y.XP) return -1;
                if (x.XP < y.XP) return 1;
                if (x.Id == y.Id) return 0;

                //This should't happen, but just in case
                if (x.Id == _adminID) return -1;
                if (y.Id == _adminID) return 1;

                return 0;
            }
        }

        public GuildMembersLoader(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        [Ninject.Inject]
        public TableCellPopup TableCellPopup { get; set; }

        [Ninject.Inject]
        public DialogPopup DialogPopup { get; set; }

        public GuildInfo Guild { private get; set; }

        public void Configure(Collection<UserCellContext> items)
        {
            _items = items;
        }

        public void LoadMemebrs ()
        {
            // A guild id of 0 or below never counts as the player's guild, even if the guild
            // service reports the same id.
            bool isPlayerInFormer = Guild.Id > 0 && Guild.Id == _networkManager.Client.MasterService.GuildService.Guild.Id;

            var isPlayerAdmin = isPlayerInFormer &&
                                (_networkManager.Client.User.DbEntity.GuildPromotionLevel ==  Level.Admin ||
                                 _networkManager.Client.User.DbEntity.GuildPromotionLevel == Level.Legend);

            //Show invites if player is in guild and can do invites
            var showInvited = isPlayerAdmin || isPlayerInFormer &&
                              (_networkManager.Client.User.DbEntity.GuildPromotionLevel == Level.Veteran
                              || _networkManager.Client.User.DbEntity.GuildPromotionLevel == Level.Inviter
                              || _networkManager.Client.User.DbEntity.GuildPromotionLevel == Level.Lowest)
                ;

            // A null member array is treated as empty. The new list takes its own copy of the
            // element sequence, so sorting it leaves the order of Guild.Members unchanged.
            var members = new List<PublishedInfo>(Guild.Members ?? new PublishedInfo[0]);
            members.Sort(new MemberComparer(Guild.Admin.Id));

            // The post-increment passes 1, 2, 3 and so on to successive members. Request and
            // invite cells always get 0.
            int number = 1; //Number for indicating members
            foreach (var resUser in members)
            {
                LoadMember(resUser, number++);
            }
                        
            // A full guild lists no requests or invites. For example, with GuildMaxUsers 30 and 30
            // members, the method returns here.
            if (members.Count >= _networkManager.Client.StaticData.GuildMaxUsers)
                return;

            if (isPlayerAdmin)
            {
                //Show pending requests only to admin
                LoadRequestedMembers();
                LoadInvitedMembers();
            }
            else if (showInvited)
            {
                //Show invites if player is in guild and can do invites
                LoadInvitedMembers();
            }
        }

        /// <summary>
        /// Sets the admin's level on the record itself, then clamps any level outside the
        /// Admin..Lowest range to Lowest. The level's numeric value is then cast directly to
        /// MemberStatus. Only the admin's cell is highlighted.
        /// </summary>
        private void LoadMember(PublishedInfo resUser, int number)
        {
            if (Guild.Admin.Id == resUser.Id)
                resUser.GuildPromotionLevel = Level.Admin;
            if (resUser.GuildPromotionLevel < Level.Admin || resUser.GuildPromotionLevel > Level.Lowest)
                resUser.GuildPromotionLevel = Level.Lowest;

            var userData = new UserCellData(resUser, (UserCellData.MemberStatus)resUser.GuildPromotionLevel, number);
            userData.HighLighted = Guild.Admin.Id == resUser.Id;

            var cell = new UserCellContext(TableCellPopup);
            cell.SetData(userData);
            _items.Add(cell);
        }

        private void LoadRequestedMembers()
        {
            var reqMembers = new List<PublishedInfo>();
            // The admin's JoinRequests list is read whenever the player has Admin or Legend level;
            // this class does no other checking first.
            foreach (var resUser in _networkManager.Client.MasterService.GuildService.Admin.JoinRequests)
            {
                var playerId = _networkManager.Client.User.DbEntity.Id;
                // An entry is kept only if its id is positive, it is not the local player, it is
                // not already a member and it is not already queued. A kept entry skips the error
                // log through continue.
                if (resUser.Id > 0 && resUser.Id != playerId)
                {
                    //Some precausion, should not also be in members or in other requests
                    if (!(Guild.Members ?? new PublishedInfo[0]).Any(x => x.Id == resUser.Id) && !reqMembers.Any(y => y.Id == resUser.Id))
                    {
                        reqMembers.Add(resUser);
                        continue;
                    }
                }
                //This should not happen
                Logger.Log<GuildMembersLoader>(Logger.Level.Error, $"user {resUser.Id} should not be in request list of clan {Guild.Id}", false);

                // In a dev build a rejected entry is still listed, and the dialog is shown once
                // for each such entry.
                if (IsDev)
                {
                    reqMembers.Add(resUser);
                    WrongClanListError();
                }
            }

            // The same XP ordering as members, with the guild admin's id as the tie-break.
            reqMembers.Sort(new MemberComparer(Guild.Admin.Id));
            foreach (var member in reqMembers)
            {
                // Requesting cells carry no roster number.
                var userData = new UserCellData(member, UserCellData.MemberStatus.Requesting, 0);
                var cell = new UserCellContext(TableCellPopup);
                cell.SetData(userData);
                _items.Add(cell);
            }
        }

        private void LoadInvitedMembers()
        {
            var inviteMembers = new List<PublishedInfo>();
            // Uses the same filtering, logging and dev-build rules as LoadRequestedMembers, but
            // reads the Invites list and produces Invited cells.
            foreach (var resUser in _networkManager.Client.MasterService.GuildService.Admin.Invites)
            {
                var playerId = _networkManager.Client.User.DbEntity.Id;
                if (resUser.Id > 0 && resUser.Id != playerId)
                {
                    //Some precausion, should not also be in members or in other requests
                    if (!(Guild.Members ?? new PublishedInfo[0]).Any(x => x.Id == resUser.Id) && !inviteMembers.Any(y => y.Id == resUser.Id))
                    {
                        inviteMembers.Add(resUser);
                        continue;
                    }
                }

                //This should not happen
                Logger.Log<GuildMembersLoader>(Logger.Level.Error, $"user {resUser.Id} should not be in invite list of clan {Guild.Id}", false);
                if (IsDev)
                {
                    inviteMembers.Add(resUser);
                    WrongClanListError();
                }
            }

            inviteMembers.Sort(new MemberComparer(Guild.Admin.Id));
            foreach (var member in inviteMembers)
            {
                var userData = new UserCellData(member, UserCellData.MemberStatus.Invited, 0);
                var cell = new UserCellContext(TableCellPopup);
                cell.SetData(userData);
                _items.Add(cell);
            }
        }

        /// <summary>
        /// Computed on first use from Application.version, with a case-insensitive search for
        /// "dev", then cached in _isDev for the rest of this loader's life.
        /// </summary>
        private bool IsDev
        {
            get
            {
                if(!_isDev.HasValue)
                    _isDev = Application.version.ToLower().Contains("dev");
                return _isDev.Value;
            }
        }

        /// <summary>
        /// Init is called before each Show so the dialog is reset to a blue button before the
        /// red-tinted message appears.
        /// </summary>
        private void WrongClanListError()
        {
            DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
            DialogPopup.Show(DialogPopup.RED + "Error! Wrong clan list! Check the log now.\n[it's a dev-build message only]" + DialogPopup.ENDCLR, true, null, null);
        }
    }
}
