namespace QuaneRel.Db.Model.Entities
{
    // Please note - when changing this, take into account UserFriendEntry.IsNeedShowingOnClient
    public enum UserFriendEntryType
    {
        /// <summary>
        /// Values are positional; add new entries after OutgoingBan so existing numbers stay the
        /// same.
        /// </summary>
        Friend,
        IncomingBan,
        IncomingInvite,
        OutgoingInvite,
        Event,
        OutgoingBan,
    }
}
