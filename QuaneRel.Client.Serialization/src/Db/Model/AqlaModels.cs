namespace QuaneRel.Db.Model
{
    /// <summary>
    /// Model ids of the balance metadata (effect settings): serialized for both the servers and the client.
    /// </summary>
    public static class AqlaModels
    {
        public const int BalanceMetadata = (int)AModelId.All;
    }
}
