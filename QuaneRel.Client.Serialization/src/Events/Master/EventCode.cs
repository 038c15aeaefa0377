/*
 * Byte codes for events the master server sends, grouped by feature: user data and match results,
 * guilds, challenges, tournaments, lobby, matching rooms, friends, chests and store.
 */
namespace QuaneRel.Events.Master
{
    /// <summary>
    /// Every value is given explicitly and the codes run from 1 to 66 without gaps, so each number
    /// stays fixed even if members are moved between groups.
    /// </summary>
    public enum EventCode : byte
    {
        UserData = 1,
        MatchResults = 2,

        DailyBonusNotify = 3,

        Discount = 4,

        RateUs = 5,

        GuildInviteReceived = 6,
        GuildInviteCancelled = 7,
        GuildUserInviteRejected = 8,
        GuildUserInviteCancelled = 9,
        GuildUserInviteAccepted = 10,
        GuildUserInviteIssued = 11,
        GuildUserKicked = 12,
        GuildUserLeaved = 13,
        GuildJoinRequestAccepted = 14,
        GuildJoinRequestRejected = 15,
        GuildUserJoinRequested = 16,
        GuildUserJoinRequestCancelled = 17,
        GuildUserJoinRequestAccepted = 18,
        GuildInternalData = 19,
        GuildYouKicked = 20,
        GuildAdminInit = 21,
        GuildBattleData = 22,

        ChallengeAddedOrUpdated = 23,
        ChallengeFinished = 24,

        TournamentRestarted = 25,
        TournamentUserPosition = 26,

        /// <summary>
        /// XP changes for a character and for the user share this single code.
        /// </summary>
        CharacterOrUserXPChanged = 27,

        ShutdownTimerUpdated = 28,

        MatchingCompleted = 29,

        GuildPromotionLevelChanged = 30,

        SmartChallengeCounterUpdated = 31,
        SmartChallengeRestart = 32,

        //see disconnect in Logout.cs
        DisconnectAsUserUnavailable = 33,

        LobbyMyInviteAdded = 34,
        LobbyMyInviteRemoved = 35,
        LobbyUserInvitesListUpdated = 36,

        LobbyStateChanged = 37,
        LobbyStateChangedWithData = 38,
        LobbyHostChanged = 39,
        LobbyChanged = 40,
        LobbyPlayerPlaced = 41,
        LobbyPlayerRemoved = 42,
        LobbySlotsInitialization = 43,
        LobbySlotModeChanged = 44,
        LobbySlotPlayerStateChanged = 45,

        /// <summary>
        /// Matching room codes 46 to 49 follow the lobby block at 34 to 45, while further lobby
        /// codes sit at 61 to 63.
        /// </summary>
        MatchingRoomSwitched = 46,
        MatchingRoomPlayersMerge = 47,
        MatchingRoomPlayerAdded = 48,
        MatchingRoomPlayerRemoved = 49,

        MatchFinishedVote = 50,
        MatchFinishedVotesInitialization = 51,

        FriendOnline = 52,
        FriendOffline = 53,
        FriendEnteredGame = 54,
        FriendLeavedGame = 55,
        FriendJoinedTeam = 56,
        FriendLeavedTeam = 57,
        FriendEvent = 58,

        ChestAdded = 59,
        ChestAddError = 60,

        LobbyPlayerNicknameChanged = 61,
        LobbyPlayerCharacterSelected = 62,
        LobbySlotsSwapped = 63,

        StorePackagesUpdated = 64,
        StoreUserAccountingUpdated = 65,

        /// <summary>
        /// Highest code in use, so 67 is the next number that keeps the sequence free of gaps.
        /// </summary>
        AbilityCardAdded = 66,
    }
}
