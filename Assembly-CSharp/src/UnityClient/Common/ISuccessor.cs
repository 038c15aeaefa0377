/*
 * A link in a chain: it is given the next successor and run with Start.
 */
namespace UnityClient.Common
{
    public interface ISuccessor
    {
        ISuccessor Successor { set; }
        void Start();
    }
}
