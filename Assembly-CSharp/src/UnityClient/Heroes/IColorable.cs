namespace UnityClient.Heroes
{
    /// <summary>
    /// Hero view whose colours can be changed.
    /// </summary>
    public interface IColorable
    {
    }
}
