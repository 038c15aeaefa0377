/*
 * Something that does its work on each call to Update.
 */
namespace UnityClient.Common
{
    public interface IUpdatable
    {
        void Update();
    }
}
