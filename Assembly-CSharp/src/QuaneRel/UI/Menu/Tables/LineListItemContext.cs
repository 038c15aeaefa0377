namespace QuaneRel.UI.Menu.Tables
{
    /// <summary>
    /// A row of a LineListTableContext; ID is the id of what the row shows (a user, a clan...).
    /// </summary>
    public abstract class LineListItemContext : EZData.Context
    {
        public int ID { get; set; }
    }
}
