namespace QuaneRel.UI.Menu.Friends
{
    /// <summary>
    /// Tabs of the friends board; the name is shown as the tab's title.
    /// </summary>
    public enum FriendFilter
    {
        InGame,
        Online,
        Clan,
        Facebook
    }
}
