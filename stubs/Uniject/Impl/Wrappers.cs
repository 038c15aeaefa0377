// Stand-in for Uniject (testable wrappers over engine objects, injected by Ninject): wrappers over engine components.
using UnityEngine;

namespace Uniject.Impl
{
    public class UnityTransform : ITransform
    {
        private readonly Transform _transform;

        public UnityTransform(GameObject obj) : this(obj.transform)
        {
        }

        internal UnityTransform(Transform transform)
        {
            _transform = transform;
        }

        public Vector3 Position
        {
            get { return _transform.position; }
            set { _transform.position = value; }
        }

        public Quaternion Rotation
        {
            get { return _transform.rotation; }
            set { _transform.rotation = value; }
        }

        public Vector3 LocalPosition
        {
            get { return _transform.localPosition; }
            set { _transform.localPosition = value; }
        }

        public Quaternion LocalRotation
        {
            get { return _transform.localRotation; }
            set { _transform.localRotation = value; }
        }

        public Vector3 localScale
        {
            set { _transform.localScale = value; }
        }

        public Vector3 EulerAngles
        {
            get { return _transform.eulerAngles; }
        }

        public Vector3 Forward
        {
            get { return _transform.forward; }
        }

        public Vector3 ForwardDirection
        {
            get { return _transform.forward; }
        }

        /// <summary>
        /// Null at the root; setting null moves it to the root.
        /// </summary>
        public ITransform Parent
        {
            get { return _transform.parent == null ? null : new UnityTransform(_transform.parent); }
            set { _transform.parent = value == null ? null : value.ToUnityTransform(); }
        }

        public bool IsDestroyed
        {
            get { return _transform == null; }
        }

        /// <summary>
        /// The direct child of that name, or null.
        /// </summary>
        public ITransform FindChild(string name)
        {
            var child = _transform.Find(name);
            return child == null ? null : new UnityTransform(child);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            _transform.Rotate(axis, angle);
        }

        public void LookAt(Vector3 worldPosition)
        {
            _transform.LookAt(worldPosition);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return _transform.TransformDirection(direction);
        }

        public Transform ToUnityTransform()
        {
            return _transform;
        }
    }

    /// <summary>
    /// The animator on the object or its children; IsValid tells whether there is one.
    /// </summary>
    public class UnityAnimator : IAnimator
    {
        private readonly Animator _animator;

        public UnityAnimator(GameObject obj)
        {
            _animator = obj.GetComponentInChildren<Animator>();
        }

        public bool IsValid
        {
            get { return _animator != null; }
        }

        public int LayerCount
        {
            get { return _animator.layerCount; }
        }

        public void SetBool(string name, bool value)
        {
            _animator.SetBool(name, value);
        }

        public void SetInteger(string name, int value)
        {
            _animator.SetInteger(name, value);
        }

        public void SetFloat(string name, float value)
        {
            _animator.SetFloat(name, value);
        }

        public void SetTrigger(string name)
        {
            _animator.SetTrigger(name);
        }

        public void ResetTrigger(string name)
        {
            _animator.ResetTrigger(name);
        }

        public bool IsInTransition(int layerIndex)
        {
            return _animator.IsInTransition(layerIndex);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return _animator.GetCurrentAnimatorStateInfo(layerIndex);
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            return _animator.GetAnimatorTransitionInfo(layerIndex);
        }

        public StateMachineBehaviour[] GetBehaviours()
        {
            return _animator.GetBehaviours();
        }
    }

    /// <summary>
    /// The object's audio source, added when it has none.
    /// </summary>
    public class UnityAudioSource : IAudioSource
    {
        private readonly AudioSource _source;

        public UnityAudioSource(GameObject obj)
        {
            _source = obj.GetComponent<AudioSource>();
            if (_source == null)
            {
                _source = obj.AddComponent<AudioSource>();
            }
        }

        public void playOneShot(AudioClip clip)
        {
            _source.PlayOneShot(clip);
        }

        public void PlayFx(AudioClip clip, float delay, float volume, float pitch)
        {
            _source.clip = clip;
            _source.volume = volume;
            _source.pitch = pitch;
            _source.PlayDelayed(delay);
        }

        public void Stop()
        {
            _source.Stop();
        }
    }

    /// <summary>
    /// The object's character controller, added when it has none.
    /// </summary>
    public class UnityCharacterController : ICharacterController
    {
        private readonly CharacterController _controller;

        public UnityCharacterController(GameObject obj)
        {
            _controller = obj.GetComponent<CharacterController>();
            if (_controller == null)
            {
                _controller = obj.AddComponent<CharacterController>();
            }
        }

        public bool Enabled
        {
            set { _controller.enabled = value; }
        }

        public Vector3 Center
        {
            set { _controller.center = value; }
        }

        public float Height
        {
            set { _controller.height = value; }
        }

        public float Radius
        {
            set { _controller.radius = value; }
        }

        public float SlopeLimit
        {
            set { _controller.slopeLimit = value; }
        }

        public float StepOffset
        {
            set { _controller.stepOffset = value; }
        }

        public void Move(Vector3 motion)
        {
            _controller.Move(motion);
        }
    }

    /// <summary>
    /// Named by the game as a field type only.
    /// </summary>
    public class UnitySphereCollider
    {
    }
}
