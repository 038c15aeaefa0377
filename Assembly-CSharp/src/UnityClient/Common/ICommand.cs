/*
 * A single action, run through the parameterless Do method.
 */
namespace UnityClient.Common
{
    public interface ICommand
    {
        void Do();
    }
}
