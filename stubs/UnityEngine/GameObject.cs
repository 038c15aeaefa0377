// Stand-in for the engine's UnityEngine.GameObject: components, activation, tags and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _asset;
        internal bool _dying;
        internal bool _dontDestroy;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            EngineHost.Register(this);
        }

        public Transform transform
        {
            get { return (Transform)_components[0]; }
        }

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a tag that is not defined
        /// in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                var parent = transform.parent;
                return !_destroyed && _activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        // a live object takes part in the frame; a prefab held as a resource never does
        internal bool IsLive
        {
            get { return !_destroyed && !_dying && !transform.root.gameObject._asset; }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            EngineHost.Refresh(this);
        }

        /// <summary>
        /// A tag that is not defined just compares unequal here, whereas Unity also reports an
        /// error for it.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
                }
            }
            if (componentType == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                transform.MoveTo(rect);
                _components[0] = rect;
                rect._gameObject = this;
                return rect;
            }
            // No DisallowMultipleComponent check is made, so a second copy of such a component is
            // added, while Unity refuses it with an error and returns null.
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
                EngineHost.Refresh(behaviour);
            return component;
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
                EngineHost.Register(behaviour);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T found)
                    return found;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return _components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return _components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            found.AddRange(t.gameObject._components.OfType<T>());
            foreach (var child in t._children.ToArray())
                Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        public void SendMessage(string methodName, object value)
        {
            var found = false;
            foreach (var behaviour in _components.OfType<MonoBehaviour>().ToArray())
            {
                for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                    if (method == null)
                        continue;
                    found = true;
                    EngineHost.Call(behaviour, method, method.GetParameters().Length == 0 ? null : new[] { value });
                    break;
                }
            }
            if (!found)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            var path = name.Split('/');
            foreach (var go in EngineHost.Objects())
            {
                if (go.name != path[path.Length - 1] || !go.activeInHierarchy)
                    continue;
                var t = go.transform;
                var i = path.Length - 1;
                while (i > 0 && t.parent != null && t.parent.name == path[i - 1])
                {
                    t = t.parent;
                    i--;
                }
                if (i == 0 || (i == 1 && path[0] == "" && t.parent == null))
                    return go;
            }
            return null;
        }
    }
}
