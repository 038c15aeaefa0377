/*
 * Something steered by a movement angle and able to jump.
 */
namespace UnityClient.Common
{
    public interface IControllable
    {
        void Move(float angle);
        void Jump();
    }
}
