namespace QuaneRel.Db.Model.Entities
{
    // Please note - when changing this, take into account UserFriendEntry.IsNeedShowingOnClient
    public enum UserFriendEventType
    {
        /// <summary>
        /// Positional values 0–8; add new events after UserAddedBySystemOffline so existing numbers
        /// stay the same.
        /// </summary>
        UserInvitedMe,
        UserCancelledInvitingMe,
        UserAcceptedMyInvite,
        UserDeclinedMyInvite,
        UserRemovedMe,
        UserBannedMe,
        UserUnbannedMe,
        UserAddedBySystem,
        UserAddedBySystemOffline,//x-promo (kung-fu)
    }
}
