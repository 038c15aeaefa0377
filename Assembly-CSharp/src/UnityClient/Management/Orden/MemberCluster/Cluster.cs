/*
 * Maps one fixed slot index onto the guild data each time Configure runs, so a slot can change
 * kind as members, requests and invites come and go. The index is checked against the members,
 * then reduced by their count and checked against the join requests, then reduced again and
 * checked against the invites; whatever is left is a free slot. The request and invite lists are
 * read only for an admin, so for anyone else every slot after the members is free.
 */
using System.Linq;
using QuaneRel.Client;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

namespace UnityClient.Management.Orden.MemberCluster
{
    /// <summary>
    /// One member slot of the player's guild, by index: slots hold the members first, then (for an
    /// admin) join requests, then sent invites; the rest are free.
    /// </summary>
    public class Cluster : IConfigurable, IVisible
    {
        private readonly int _memberIndex;
        private readonly QuaneRelClient _client;

        public Cluster(int memberIndex, INetworkManager networkManager)
        {
            _memberIndex = memberIndex;
            _client = networkManager.Client;
        }

        public UserPublishedInfo Member { get; private set; }
        public bool IsRequest { get; private set; }
        public bool IsInvite { get; private set; }
        public bool IsFree { get; private set; }
        public bool Visible { get; set; }

        public void Configure()
        {
            var guildService = _client.MasterService.GuildService;
            // A guild with no member array counts as empty, so every slot falls through to the
            // later lists.
            var members = guildService.Guild.Members ?? new UserPublishedInfo[0];
            var requests = guildService.Admin.IsAdmin ? guildService.Admin.JoinRequests.ToArray() : new UserPublishedInfo[0];
            var invites = guildService.Admin.IsAdmin ? guildService.Admin.Invites.ToArray() : new UserPublishedInfo[0];

            // A local copy, because the checks below subtract each list's length from it in turn.
            int index = _memberIndex;
            // The flags are cleared first so that a slot that was a request or invite last time
            // does not keep the old flag.
            IsRequest = false;
            IsInvite = false;
            IsFree = false;
            if (index < members.Length)
            {
                Member = members[index];
            }
            else if ((index -= members.Length) < requests.Length)
            {
                // Example: with 3 members and 2 requests, slot 4 gives 4 - 3 = 1, which is below
                // 2, so it shows requests[1].
                Member = requests[index];
                IsRequest = true;
            }
            else if ((index -= requests.Length) < invites.Length)
            {
                Member = invites[index];
                IsInvite = true;
            }
            else
            {
                // A free slot holds no member, only the default value.
                Member = default(UserPublishedInfo);
                IsFree = true;
            }
            // Every kind of slot, free ones included, ends up visible.
            Visible = true;
        }
    }
}
