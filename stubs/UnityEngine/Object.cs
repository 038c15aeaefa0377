// Stand-in for the engine's UnityEngine.Object: identity, lifetime (a destroyed object equals null), Instantiate and Find.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        private string _name = "";
        internal bool _destroyed;

        public string name
        {
            get { return NameOwner._name; }
            set { NameOwner._name = value ?? ""; }
        }

        internal virtual Object NameOwner
        {
            get { return this; }
        }

        // a copy with its own identity (Instantiate of an object that is not a GameObject or component)
        internal Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = ++_nextId;
            copy._name = _name + "(Clone)";
            return copy;
        }

        public int GetInstanceID()
        {
            return _id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return _id;
        }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if ((object)o == null && other != null)
                return false;
            return Same(this, o);
        }

        private static bool Same(Object a, Object b)
        {
            var aNull = (object)a == null;
            var bNull = (object)b == null;
            if (aNull && bNull)
                return true;
            if (bNull)
                return a._destroyed;
            if (aNull)
                return b._destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b)
        {
            return Same(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !Same(a, b);
        }

        public static implicit operator bool(Object o)
        {
            return (object)o != null && !o._destroyed;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj)
                EngineHost.DestroyLater(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
                EngineHost.DestroyNow(obj);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Here a child marks its root, but Unity accepts only root objects and warns for
            // others.
            if (go)
                go.transform.root.gameObject._dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)EngineHost.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)EngineHost.Clone(original, parent);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return EngineHost.FindObjects(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineHost.FindObjects(typeof(T)).Cast<T>().ToArray();
        }

    }
}
