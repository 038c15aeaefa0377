/*
 * Names the two directions, ascending and descending, a list can be sorted in.
 */
namespace QuaneRel.UI.Menu.Friends
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
