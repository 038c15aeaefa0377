/*
 * Master-server protocol enums: operation codes, join-random modes, the reply to setting an
 * authentication factor, the serializable client platform, and rate-us answers.
 */
using System;

namespace QuaneRel.Operations.Master
{
    /// <summary>
    /// Operation codes are explicit and run from 1 to 104 with no gaps, so each code stays fixed if
    /// members are reordered and the next new one would be 105.
    /// </summary>
    public enum OperationCode : byte
    {
        Authenticate = 1,
        JoinRandomGame = 2,
        InitializeClientVersion = 3,
        RestoreAuthKeyByGameCenter = 4,
        RestoreAuthKeyByGooglePlayService = 5,
        RestoreAuthKeyByFacebook = 6,
        CancelMatching = 7,
        SelectItem = 8,
        CancelDiscount = 9,
        FinishUpgrade = 10,
        GetDailyBonus = 11,
        RateUs = 12,
        GuildGetInfoByName = 13,
        GuildJoin = 14,
        GuildRejectInvite = 15,
        GuildCancelAskJoin = 16,
        GuildLeave = 17,
        GuildCreateOrAlter = 18,
        GuildSetOwner = 19,
        GuildInviteOrAcceptJoin = 20,
        GuildRejectUser = 21,
        GuildSetSignature = 22,
        GuildSetName = 23,
        GuildBattleCheckIn = 24,
        GetUser = 25,
        GetUsersByFb = 26,
        GetUsersByXP = 27,
        GetGuildsByXP = 28,
        GetGuildJoinRecommendations = 29,
        GetUsersByRating = 30,
        /// <summary>
        /// Admin operations at 31 to 33 share the same code space as player operations and are told
        /// apart only by their number.
        /// </summary>
        AdminReloadStaticData = 31,
        AdminRestartTournament = 32,
        AdminSetShutdownTimer = 33,
        ReserveChangeNickname = 34,
        SelectAbilities = 35,
        SlotSwapAbilities = 36,
        SelectCharacter = 37,
        SetAbilityViewed = 38,
        FindMatchingUsers = 39,
        FindMatchingGuilds = 40,
        SetPushToken = 41,
        SetUserSignature = 42,
        SetUserAutoFlaggedForChat = 43,
        GetTournamentTop = 44,
        CollectTournamentReward = 45,
        CompleteChallenge = 46,
        ProcessFacebookInvite = 47,
        CollectComeBackBonus = 48,
        GetFbLikeReward = 49,
        FuseRefillPotions = 50,
        Report = 51,
        SetAvatar = 52,
        SetFacebook = 53,
        VerifyFacebook = 54,
        SyncFriendsFacebook = 55,
        SetGameCenter = 56,
        SetGooglePlayService = 57,
        GuildSetUserPromotionLevel = 58,
        GuildSetBadgeByPreset = 59,
        GuildSetBadgeCustom = 60,
        ClaimPotBonus = 61,
        SmartChallengeCollect = 62,
        GetClientStorage = 63,
        SetClientStorage = 64,
        DeleteClientStorage = 65,
        VideoRewardRefill = 66,
        VideoRewardAbilityBoost = 67,
        DeleteAuthToken = 68,
        GuildRetrieveFirstJoinReward = 69,
        SendModeratorFlagOnUserChat = 70,
        SendModeratorFlagOnUserProfile = 71,
        SendModeratorFlagOnGuildProfile = 72,
        SetIncomingSupportMessageViewed = 73,

        /// <summary>
        /// Lobby operations occupy 74 to 86, with LobbyCreate last in the block rather than first.
        /// </summary>
        LobbyAcceptInvite = 74,
        LobbyRejectInvite = 75,
        LobbySetInvitedUsersList = 76,
        LobbyAddRemoveInvites = 77,
        LobbyLeave = 78,
        LobbyConfirmReady = 79,
        LobbyCancelReady = 80,
        LobbyStartMatchmaking = 81,
        LobbyCancelMatchmaking = 82,
        LobbyChatMessage = 83,
        LobbyKickPlayer = 84,
        LobbySetSlotMode = 85,
        LobbyCreate = 86,

        MatchFinishedSubmitVote = 87,

        BattleAgain = 88,
        QuitBattleAgain = 89,

        FriendsRemoveFriend = 90,
        FriendsSendInvite = 91,
        FriendsCancelInvite = 92,
        FriendsAcceptInvite = 93,
        FriendsDeclineInvite = 94,
        FriendsBanInviter = 95,
        FriendsUnbanInviter = 96,

        SetPublishingOnlineStatusMode = 97,

        GetUsersById = 98,

        /// <summary>
        /// Chest and package purchase operations take 99 to 101, followed by the tutorial codes at
        /// 102 and 103.
        /// </summary>
        ChestOpen = 99,
        ChestAwardGoldToOpen = 100,
        PackagePurchase = 101,
        TutorialSetStepOrFinish = 102,

        TutorialFirstChestSupply = 103,

        SendBraredexAnalitics = 104,
    }

    /// <summary>
    /// Join modes numbered from zero, so Default is also the enum's default value.
    /// </summary>
    public enum JoinRandomType
    {
        Default,
        FromLastMatch,
        Random,
    }

    /// <summary>
    /// Short reply where Ok is zero and every failure is negative, matching the sign convention of
    /// the other response enums here.
    /// </summary>
    public enum SetAuthenticationFactorResponse : short
    {
        Ok = 0,
        Error = -1, // something wrong...
        AlreadyExists = -2,
        TemporarilyUnavailable = -3,
    }

    /// <summary>
    /// Marked Serializable and byte-backed, with explicit values so the stored platform number does
    /// not depend on member order.
    /// </summary>
    [Serializable]
    public enum ClientType : byte
    {
        PC = 0,
        iOS = 1,
        Android = 2,
    }

    /// <summary>
    /// Byte-backed answer to a rate-us prompt, where None is the zero default.
    /// </summary>
    public enum RateUsResultType : byte
    {
        None,
        RateNow,
        Later,
        NeverRemind
    }
}
