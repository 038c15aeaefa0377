// Stand-in for Uniject (testable wrappers over engine objects, injected by Ninject): a game object and its components.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Uniject
{
    /// <summary>
    /// A game object as the game's components see it; its components get Update each frame and OnDestroy when it goes.
    /// </summary>
    public abstract class TestableGameObject
    {
        internal readonly List<TestableComponent> Components = new List<TestableComponent>();

        public abstract ITransform transform { get; }
        public abstract string name { set; }
        public abstract int layer { set; }
        public abstract bool active { get; set; }

        public abstract void Destroy();
        public abstract void StartCoroutine(IEnumerator routine);
        public abstract void StopCoroutine(IEnumerator routine);
        public abstract void StopAllCoroutines();

        /// <summary>
        /// Calls Repeate on the added repeatables after time seconds, then every period seconds, until CancelInvoke.
        /// </summary>
        public abstract void StartInvokeRepeating(float time, float period);
        public abstract void CancelInvoke();
        public abstract void AddInvokeRepeatable(IInvokeRepeatable repeatable);
        public abstract bool RemoveInvokeRepeatable(IInvokeRepeatable repeatable);
    }

    public class TestableComponent
    {
        private static readonly ILogger Logger = new UnityLogger();

        public TestableComponent(TestableGameObject obj)
        {
            Obj = obj;
            obj.Components.Add(this);
        }

        public TestableGameObject Obj { get; private set; }

        /// <summary>
        /// Whether its game object is active in the scene.
        /// </summary>
        public bool enabled
        {
            get { return Obj.active; }
        }

        protected ILogger logger
        {
            get { return Logger; }
        }

        public virtual void Update()
        {
        }

        public virtual void OnDestroy()
        {
        }

        private class UnityLogger : ILogger
        {
            public void Log(string message)
            {
                Debug.Log(message);
            }
        }
    }

    /// <summary>
    /// On an injected TestableGameObject: build it from the prefab loaded through Resources at this path.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.Property)]
    public class ResourceAttribute : System.Attribute
    {
        public ResourceAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
