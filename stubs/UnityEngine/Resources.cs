// Stand-in for the engine's UnityEngine.Resources: what the host registered under a path, else a blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _placeholders = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (EngineHost._resources.TryGetValue(path, out var asset))
            {
                if (systemTypeInstance.IsInstanceOfType(asset))
                    return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) && go.GetComponent(systemTypeInstance) != null)
                    return go.GetComponent(systemTypeInstance);
            }
            var key = path + "|" + systemTypeInstance.FullName;
            if (!_placeholders.TryGetValue(key, out var placeholder))
                _placeholders[key] = placeholder = Blank(path.Substring(path.LastIndexOf('/') + 1), systemTypeInstance);
            return placeholder;
        }

        // missing art is a blank placeholder: an empty prefab, a prefab holding the asked component, or an empty asset
        private static Object Blank(string name, Type type)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var placeholder = EngineHost.NewAsset(name, go =>
                {
                    if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform))
                        go.AddComponent(type);
                });
                return typeof(Component).IsAssignableFrom(type) ? (Object)placeholder.GetComponent(type) : placeholder;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return EngineHost._resources
                .Where(p => p.Key == path || p.Key.StartsWith(path + "/"))
                .Select(p => p.Value)
                .OfType<T>()
                .ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return EngineHost.AllObjects().OfType<T>().ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { _done = true };
        }
    }
}
