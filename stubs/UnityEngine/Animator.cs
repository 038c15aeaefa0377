// Stand-in for the engine's Animator with a blank controller: parameters are kept; a trigger, Play or a non-zero integer passes through a state
// with an empty clip, so the state machine behaviours see it enter on the next frame and exit on the one after.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int nameHash, float normalizedTime)
        {
            shortNameHash = nameHash;
            this.normalizedTime = normalizedTime;
        }

        public int shortNameHash { get; }
        public float normalizedTime { get; }

        // the blank controller's states carry no tags
        public bool IsTag(string tag)
        {
            return false;
        }
    }

    public struct AnimatorTransitionInfo
    {
        public int userNameHash { get; }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : Behaviour
    {
        internal static readonly List<Animator> _all = new List<Animator>();
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
        private readonly List<int> _pending = new List<int>();
        private readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        private readonly List<StateMachineBehaviour> _behaviours = new List<StateMachineBehaviour>();
        // the controller asset's behaviours, kept by a copy of the animator, which makes its own instances of them
        private List<StateMachineBehaviour> _controller = new List<StateMachineBehaviour>();
        private int _state;
        private float _normalizedTime;
        private bool _playback;

        public Animator()
        {
            _all.Add(this);
        }

        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void SetBool(string name, bool value) { _parameters[StringToHash(name)] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return _parameters.TryGetValue(id, out var v) && v is bool b && b; }
        public void SetInteger(string name, int value)
        {
            _parameters[StringToHash(name)] = value;
            // a non-zero index (a strike, an ability) leads into its state like a trigger
            if (value != 0)
                SetTrigger(name);
        }

        public void SetFloat(string name, float value) { _parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { _parameters[id] = value; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }

        public void SetTrigger(int id)
        {
            if (!_pending.Contains(id))
                _pending.Add(id);
        }

        public void ResetTrigger(int id)
        {
            _pending.Remove(id);
        }

        public void Play(string stateName)
        {
            SetTrigger(stateName);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            _layerWeights[layerIndex] = weight;
        }

        // the base layer, and any layer the game has given a weight
        public int layerCount
        {
            get { return _layerWeights.Count == 0 ? 1 : Math.Max(1, _layerWeights.Keys.Max() + 1); }
        }

        // empty clips end at once, so no transition is ever under way
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return _layerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
        }

        public void StartPlayback()
        {
            _playback = true;
        }

        public void StopPlayback()
        {
            _playback = false;
        }

        public void ForceStateNormalizedTime(float normalizedTime)
        {
            _normalizedTime = normalizedTime;
        }

        public void Rebind()
        {
            _parameters.Clear();
            _pending.Clear();
            _state = 0;
            _normalizedTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(_state, _normalizedTime);
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            return new AnimatorTransitionInfo();
        }

        // the controller's behaviours are made as first asked for, like any missing asset
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            var found = GetBehaviours().OfType<T>().FirstOrDefault();
            if (found == null)
            {
                _behaviours.Add(found = ScriptableObject.CreateInstance<T>());
                _controller.Add(found);
            }
            return found;
        }

        public StateMachineBehaviour[] GetBehaviours()
        {
            foreach (var b in _controller.Skip(_behaviours.Count))
                _behaviours.Add((StateMachineBehaviour)Activator.CreateInstance(b.GetType(), true));
            return _behaviours.ToArray();
        }

        // one evaluation: the current state's empty clip ends and the next requested state starts
        public void Update(float deltaTime)
        {
            if (_playback)
                return;
            if (_state != 0)
            {
                var exited = new AnimatorStateInfo(_state, 1f);
                _state = 0;
                foreach (var b in GetBehaviours())
                    b.OnStateExit(this, exited, 0);
            }
            if (_pending.Count == 0)
                return;
            _state = _pending[0];
            _pending.RemoveAt(0);
            _normalizedTime = 0f;
            var entered = new AnimatorStateInfo(_state, 0f);
            foreach (var b in GetBehaviours())
                b.OnStateEnter(this, entered, 0);
        }
    }
}
