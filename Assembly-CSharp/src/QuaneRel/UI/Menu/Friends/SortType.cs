namespace QuaneRel.UI.Menu.Friends
{
    /// <summary>
    /// Order of the friends list.
    /// </summary>
    public enum SortType
    {
        ByRating,
        AZOrder,
        ByDate,
        ByOnline
    }
}
