namespace UnityClient.Flush
{
    /// <summary>
    /// Objects that can write out pending state on demand.
    /// </summary>
    public interface IFlushable
    {
        void Flush();
    }
}
