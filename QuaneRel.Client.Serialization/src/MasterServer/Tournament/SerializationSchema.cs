namespace QuaneRel.MasterServer.Tournament
{
    /// <summary>
    /// Model id of the tournament data, kept by the servers and shown by the client.
    /// </summary>
    public static class SerializationSchema
    {
        public const AModelId TournamentSagaSchema = AModelId.All;
    }
}
