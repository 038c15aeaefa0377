// Stand-in for the engine's UnityEngine.Resources: what the host registered under a path, else a blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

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
            // A path with no asset, or none of the asked type, gives a blank cached once per path
            // and type, never null as Unity's Load returns; later calls get that same blank.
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
                        Empty(go.AddComponent(type), 0);
                });
                return typeof(Component).IsAssignableFrom(type) ? (Object)placeholder.GetComponent(type) : placeholder;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            Empty(asset, 0);
            return asset;
        }

        // as the engine's serializer leaves a blank asset: the game's serialized strings, lists and serializable objects are empty, not null
        private static void Empty(object obj, int depth)
        {
            for (var type = obj.GetType(); type != null && type.Assembly.GetName().Name == "Assembly-CSharp"; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var t = field.FieldType;
                    if (field.IsNotSerialized || field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)) || field.GetValue(obj) != null)
                        continue;
                    if (t == typeof(string))
                        field.SetValue(obj, "");
                    else if (t.IsArray)
                        field.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                        field.SetValue(obj, Activator.CreateInstance(t));
                    else if (depth < 5 && t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false))
                    {
                        var value = FormatterServices.GetUninitializedObject(t);
                        Empty(value, depth + 1);
                        field.SetValue(obj, value);
                    }
                }
            }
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

        /// <summary>
        /// No asset is released here; the operation comes back already done, while Unity actually
        /// unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { _done = true };
        }
    }
}
