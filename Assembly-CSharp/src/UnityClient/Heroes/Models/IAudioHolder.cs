namespace UnityClient.Heroes.Models
{
    /// <summary>
    /// Holder of a hero's sound clips.
    /// </summary>
    public interface IAudioHolder
    {
    }
}
