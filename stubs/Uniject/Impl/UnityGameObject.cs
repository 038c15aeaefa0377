// Stand-in for Uniject (testable wrappers over engine objects, injected by Ninject): the wrapper over an engine game object.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Uniject.Impl
{
    public class UnityGameObject : TestableGameObject
    {
        private readonly UnityGameObjectBridge _bridge;
        private readonly ITransform _transform;

        public UnityGameObject(GameObject obj)
        {
            this.obj = obj;
            _transform = new UnityTransform(obj);
            _bridge = obj.AddComponent<UnityGameObjectBridge>();
            _bridge.Owner = this;
        }

        public GameObject obj { get; private set; }

        public override ITransform transform
        {
            get { return _transform; }
        }

        public override string name
        {
            set { obj.name = value; }
        }

        public override int layer
        {
            set { obj.layer = value; }
        }

        public override bool active
        {
            get { return obj.activeInHierarchy; }
            set { obj.SetActive(value); }
        }

        /// <summary>
        /// Setting true keeps the object when another scene loads.
        /// </summary>
        public bool DontDestroyOnLoad
        {
            set
            {
                if (value)
                {
                    Object.DontDestroyOnLoad(obj);
                }
            }
        }

        public override void Destroy()
        {
            Object.Destroy(obj);
        }

        public override void StartCoroutine(IEnumerator routine)
        {
            _bridge.StartCoroutine(routine);
        }

        public override void StopCoroutine(IEnumerator routine)
        {
            _bridge.StopCoroutine(routine);
        }

        public override void StopAllCoroutines()
        {
            _bridge.StopAllCoroutines();
        }

        public override void StartInvokeRepeating(float time, float period)
        {
            _bridge.InvokeRepeating(UnityGameObjectBridge.RepeatMethod, time, period);
        }

        public void StartInvokeRepeating(IInvokeRepeatable repeatable, float time, float period)
        {
            AddInvokeRepeatable(repeatable);
            StartInvokeRepeating(time, period);
        }

        public override void CancelInvoke()
        {
            _bridge.CancelInvoke();
        }

        public override void AddInvokeRepeatable(IInvokeRepeatable repeatable)
        {
            if (!_bridge.Repeatables.Contains(repeatable))
            {
                _bridge.Repeatables.Add(repeatable);
            }
        }

        public override bool RemoveInvokeRepeatable(IInvokeRepeatable repeatable)
        {
            return _bridge.Repeatables.Remove(repeatable);
        }

        /// <summary>
        /// Adds a listener component of type T for this object's animation events; one that is an
        /// IAnimatorEventListener is given the handler to pass them on to.
        /// </summary>
        public T AddAnimatorEventListener<T>(object handler) where T : Component
        {
            var listener = obj.AddComponent<T>();
            var receiver = listener as IAnimatorEventListener;
            if (receiver != null)
            {
                receiver.SetHandler(handler);
            }
            return listener;
        }
    }

    /// <summary>
    /// The engine-side part of a UnityGameObject: runs its coroutines and invokes and passes Update and OnDestroy to
    /// its components.
    /// </summary>
    internal class UnityGameObjectBridge : MonoBehaviour
    {
        public const string RepeatMethod = "Repeat";

        public readonly List<IInvokeRepeatable> Repeatables = new List<IInvokeRepeatable>();

        public TestableGameObject Owner { get; set; }

        private void Repeat()
        {
            foreach (var repeatable in Repeatables.ToArray())
            {
                repeatable.Repeate();
            }
        }

        private void Update()
        {
            foreach (var component in Owner.Components.ToArray())
            {
                component.Update();
            }
        }

        private void OnDestroy()
        {
            foreach (var component in Owner.Components.ToArray())
            {
                component.OnDestroy();
            }
        }
    }
}
