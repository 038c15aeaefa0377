namespace UnityClient
{
    /// <summary>
    /// Set up once its dependencies are ready.
    /// </summary>
    public interface IConfigurable
    {
        void Configure();
    }
}
