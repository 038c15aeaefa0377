using System;
using System.Collections.Generic;

namespace IoC
{
    /// <summary>
    /// Service locator for objects built by the kernel that plain code needs to reach; one object
    /// per type, the last registered wins.
    /// </summary>
    public static class Ioc
    {
        private static readonly Dictionary<Type, object> _objects = new Dictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            _objects[typeof(T)] = instance;
        }

        /// <summary>
        /// Returns null when nothing of that type is registered.
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            object instance;
            return _objects.TryGetValue(typeof(T), out instance) ? (T)instance : null;
        }

        public static void Unregister<T>()
        {
            _objects.Remove(typeof(T));
        }
    }
}
