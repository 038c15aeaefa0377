namespace UnityClient.Common
{
    /// <summary>
    /// Visual part of a game entity.
    /// </summary>
    public interface IView
    {
    }
}
