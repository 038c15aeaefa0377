namespace QuaneRel.Databases.Base
{
    /// <summary>
    /// A row of a database table.
    /// </summary>
    public interface IDatabaseEntity
    {
    }
}
