/*
 * Holds what the server sends back after authentication, for a client to unpack. The user and the
 * optional static data arrive as raw byte arrays, so a separate step must deserialize them.
 * Alongside them come a timestamp, the tournament state and position, guild join and leave
 * counters, the game server names, five friend-related lists of published user info, an optional
 * last daily chest time and store data. Codes 3 and 6 are unused, so the numbering has gaps.
 * Members 1, 11 and 17 are optional and may be left unset.
 */
using System;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;
using QuaneRel.MasterServer.Tournament;

namespace QuaneRel.Operations.Master
{
   
    public class AuthenticateResponse
    {
        /// <summary>
        /// Raw bytes: this class does not decode them into a user object.
        /// </summary>
        [DataMember(Code = 0)]
        public byte[] SerializedUser { get; set; }

        [DataMember(Code = 1, IsOptional = true)]
        public byte[] SerializedStaticData { get; set; }

        [DataMember(Code = 2)]
        public long UtcTimestamp { get; set; }

        [DataMember(Code = 4)]
        public TournamentState TournamentState { get; set; }

        [DataMember(Code = 5)]
        public TournamentUserPosition TournamentPosition { get; set; }

        [DataMember(Code = 7)]
        public int GuildUserJoinCounter { get; set; }

        [DataMember(Code = 8)]
        public int GuildUserLeaveCounter { get; set; }

        [DataMember(Code = 9)]
        public string[] GameServers { get; set; }

        [DataMember(Code = 10)]
        public bool WasPreviousSessionDisconnected { get; set; }

        /// <summary>
        /// Optional, so it stays null when no new token is issued.
        /// </summary>
        [DataMember(Code = 11, IsOptional = true)]
        public byte[] NewToken { get; set; }

        [DataMember(Code = 12)]
        public User.PublishedInfo[] FriendInfos { get; set; }

        [DataMember(Code = 13)]
        public User.PublishedInfo[] FriendsIncomingInvitesInfos { get; set; }

        [DataMember(Code = 14)]
        public User.PublishedInfo[] FriendsOutgoingInvitesInfos { get; set; }

        [DataMember(Code = 15)]
        public User.PublishedInfo[] FriendsInvitedEventsUsers { get; set; }

        [DataMember(Code = 16)]
        public User.PublishedInfo[] FriendOutogingBanInfos { get; set; }

		/// <summary>
		/// Nullable, so an absent value stays null instead of becoming a default date.
		/// </summary>
		[DataMember(Code = 17, IsOptional = true)]
		public DateTime? LastDailyChestTime { get; set; }

		[DataMember(Code = 18)]
		public Common.Shared.StoreDynamicData StoreDynamicData { get; set; }
    }
}
