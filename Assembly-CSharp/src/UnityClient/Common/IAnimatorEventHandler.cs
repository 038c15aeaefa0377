namespace UnityClient.Common
{
    /// <summary>
    /// View that gets an animator event listener added to its object.
    /// </summary>
    public interface IAnimatorEventHandler
    {
    }
}
