namespace QuaneRel
{
    /// <summary>
    /// Model id of the types that also carry XML info; the binary model takes them for servers and client alike.
    /// </summary>
    public static class SerializationModel
    {
        public const AModelId WithXmlInfo = AModelId.All;
    }
}
