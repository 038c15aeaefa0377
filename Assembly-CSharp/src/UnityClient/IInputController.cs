using System;

namespace UnityClient
{
    /// <summary>
    /// Source of the local player's input, polled once a frame through UpdateInputType.
    /// </summary>
    public interface IInputController
    {
        event Action<InputInfo> InputInfoUpdated;

        void Configure(NGUIJoystick joystick);

        InputInfo UpdateInputType();

        void Attack();

        void PrepareAttack();

        void Block(bool isBlocking);

        /// <summary>
        /// Drops pending input and reports a stop.
        /// </summary>
        void Reset();

        void Destroy();
    }
}
