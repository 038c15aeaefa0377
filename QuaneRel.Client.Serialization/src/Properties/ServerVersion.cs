namespace QuaneRel.Properties
{
    /// <summary>
    /// A const is copied into every assembly that references it at compile time, so dependents must
    /// be rebuilt to see a new value.
    /// </summary>
    public static class ServerVersion
    {
        //Do not change this format (ServerVersion regex in build.ps1)
        public const string V = "1.15.0.47";
    }
}
