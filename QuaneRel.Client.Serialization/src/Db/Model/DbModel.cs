namespace QuaneRel.Db.Model
{
    /// <summary>
    /// Model id of the database settings values, sent on to the client with the static data.
    /// </summary>
    public static class DbModel
    {
        public const AModelId Id = AModelId.All;
    }
}
