namespace UnityClient
{
    /// <summary>
    /// Enum which represents different servers types
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// Server environment the client connects to.
        /// </summary>
        DEV,
        DEV2,
        STAGE,
        COMPLIENCE,
        PRODUCTION
    }
}
