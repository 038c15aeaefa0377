// Stand-in for Uniject (testable wrappers over engine objects, injected by Ninject): the interfaces the game names.
using UnityEngine;

namespace Uniject
{
    public interface ITransform
    {
        Vector3 Position { get; set; }
        Quaternion Rotation { get; set; }
        Vector3 LocalPosition { get; set; }
        Quaternion LocalRotation { get; set; }
        Vector3 localScale { set; }
        Vector3 EulerAngles { get; }
        Vector3 Forward { get; }
        Vector3 ForwardDirection { get; }
        ITransform Parent { get; set; }
        bool IsDestroyed { get; }
        ITransform FindChild(string name);
        void Rotate(Vector3 axis, float angle);
        void LookAt(Vector3 worldPosition);
        Vector3 TransformDirection(Vector3 direction);
        Transform ToUnityTransform();
    }

    public interface IAnimator
    {
        bool IsValid { get; }
        int LayerCount { get; }
        void SetBool(string name, bool value);
        void SetInteger(string name, int value);
        void SetFloat(string name, float value);
        void SetTrigger(string name);
        void ResetTrigger(string name);
        bool IsInTransition(int layerIndex);
        AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex);
        AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex);
        StateMachineBehaviour[] GetBehaviours();
    }

    public interface IAudioSource
    {
        void playOneShot(AudioClip clip);
        void PlayFx(AudioClip clip, float delay, float volume, float pitch);
        void Stop();
    }

    public interface ICharacterController
    {
        bool Enabled { set; }
        Vector3 Center { set; }
        float Height { set; }
        float Radius { set; }
        float SlopeLimit { set; }
        float StepOffset { set; }
        void Move(Vector3 motion);
    }

    public interface ICamera
    {
        bool Enabled { get; set; }
    }

    /// <summary>
    /// Called on each repeat of its game object's invoke-repeating.
    /// </summary>
    public interface IInvokeRepeatable
    {
        void Repeate();
    }

    /// <summary>
    /// A component that passes its game object's animation events on to the handler it is given.
    /// </summary>
    public interface IAnimatorEventListener
    {
        void SetHandler(object handler);
    }

    public interface ILogger
    {
        void Log(string message);
    }
}
