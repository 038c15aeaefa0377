/*
 * Anything that can be destroyed through Destroy.
 */
namespace UnityClient.Unsorted
{
    public interface IDestoyable
    {
        void Destroy();
    }
}
