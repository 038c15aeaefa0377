namespace QuaneRel
{
    /// <summary>
    /// Model ids of the shared game settings and of the master server's data; both reach the client.
    /// </summary>
    public static class ModelIds
    {
        public const int SharedSettingsModel = (int)AModelId.All;
        public const int Master = (int)AModelId.All;
    }
}
