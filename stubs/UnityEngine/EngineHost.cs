// Stand-in for the engine's player loop: the host registers scenes and resources and runs frames (the game never calls this).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Runs the imitated player loop for a host, which registers scenes and resources and then
    /// calls RunFrame; each frame advances Time, applies pending scene loads, calls Start,
    /// FixedUpdate and Update, runs invokes, coroutines and animators, calls LateUpdate, rebuilds
    /// layouts, runs end-of-frame coroutines and then carries out due destroys. Script lifecycle
    /// goes through Refresh, which calls Awake, OnEnable and OnDisable as activity changes. The
    /// _suspend counter holds Refresh back while scenes, prefabs and clones are built, so Awake
    /// runs only after the whole build. Hook methods are looked up once per script type and cached.
    /// </summary>
    public static class EngineHost
    {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly List<string> _sceneOrder = new List<string>();
        internal static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Invocation> _invokes = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<SceneLoad> _loads = new List<SceneLoad>();
        private static readonly Dictionary<Type, Hooks> _hooks = new Dictionary<Type, Hooks>();
        private static readonly Stopwatch _frameClock = new Stopwatch();
        private static int _suspend;
        private static float _fixedTime;
        private static bool _quitRequested;

        /// <summary>Folder of Application.persistentDataPath and the PlayerPrefs file.</summary>
        public static string DataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");

        public static string BundleIdentifier { get; set; } = "com.example.game";

        public static string Version { get; set; } = "1.0";

        public static int ScreenWidth { get; set; } = 1280;

        public static int ScreenHeight { get; set; } = 720;

        /// <summary>Touches that Input reports during the next frames (none unless the host gives some).</summary>
        public static readonly List<Touch> Touches = new List<Touch>();

        /// <summary>True once the game called Application.Quit or the host called Quit.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>Name of the last scene loaded in single mode.</summary>
        public static string ActiveScene { get; private set; } = "";

        /// <summary>Registers the builder that makes the objects of a scene; it runs when the game loads that scene.
        /// The order of first registration is the scenes' build order.</summary>
        public static void AddScene(string name, Action build)
        {
            _scenes[name] = build;
            if (!_sceneOrder.Contains(name))
                _sceneOrder.Add(name);
        }

        // -1 for a scene that is not registered, as for one not in the build
        internal static int SceneBuildIndex(string name)
        {
            return _sceneOrder.IndexOf(name);
        }

        /// <summary>Registers what Resources.Load answers for this path (a GameObject becomes a prefab: its scripts never run).</summary>
        public static void AddResource(string path, Object asset)
        {
            if (asset is GameObject go)
                go._asset = true;
            _resources[path] = asset;
        }

        /// <summary>Builds a prefab registered under the path; the builder fills the given root (scripts of a prefab do not run).</summary>
        public static GameObject AddPrefab(string path, Action<GameObject> build)
        {
            var root = NewAsset(path.Substring(path.LastIndexOf('/') + 1), build);
            _resources[path] = root;
            return root;
        }

        internal static GameObject NewAsset(string name, Action<GameObject> build)
        {
            _suspend++;
            var root = new GameObject(name);
            root._asset = true;
            try
            {
                build(root);
            }
            finally
            {
                _suspend--;
            }
            return root;
        }

        /// <summary>Runs one frame with the real time passed since the last one.</summary>
        public static void RunFrame()
        {
            var elapsed = _frameClock.IsRunning ? (float)_frameClock.Elapsed.TotalSeconds : 0f;
            _frameClock.Restart();
            RunFrame(elapsed);
        }

        /// <summary>Runs frames at Application.targetFrameRate until done() holds or the quit; false after timeoutSeconds of real time.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (HasQuit || clock.Elapsed.TotalSeconds > timeoutSeconds)
                    return false;
                var start = clock.Elapsed.TotalSeconds;
                RunFrame();
                var rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
                var rest = 1.0 / rate - (clock.Elapsed.TotalSeconds - start);
                if (rest > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            return true;
        }

        /// <summary>Runs one frame in which deltaTime seconds of game time pass.</summary>
        public static void RunFrame(float deltaTime)
        {
            if (HasQuit)
                return;
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.deltaTime = Math.Min(deltaTime, 1f / 3f) * Time.timeScale;
            Time.smoothDeltaTime = Time.frameCount == 1 ? Time.deltaTime : Time.smoothDeltaTime * 0.8f + Time.deltaTime * 0.2f;
            Time.time += Time.deltaTime;

            RunSceneLoads();
            foreach (var b in _behaviours.ToArray())
            {
                if (b._on && !b._started)
                {
                    b._started = true;
                    Call(b, HooksOf(b).Start, null);
                }
            }
            _fixedTime += Time.deltaTime;
            while (_fixedTime >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                _fixedTime -= Time.fixedDeltaTime;
                CallAll(h => h.FixedUpdate, null);
            }
            CallAll(h => h.Update, null);
            foreach (var invocation in _invokes.ToArray())
                invocation.Run();
            _invokes.RemoveAll(i => i.Done);
            StepCoroutines(false);
            foreach (var animator in Animator._all.ToArray())
            {
                if (animator._destroyed)
                    Animator._all.Remove(animator);
                else if (animator.enabled && animator.gameObject.IsLive && animator.gameObject.activeInHierarchy)
                    Run(() => animator.Update(Time.deltaTime));
            }
            CallAll(h => h.LateUpdate, null);
            foreach (var b in _behaviours.ToArray())
            {
                // Every enabled layout group rebuilds each frame here, whereas Unity rebuilds only
                // layouts marked dirty.
                if (b._on && b is LayoutGroup group)
                    Run(group.Rebuild);
            }
            StepCoroutines(true);

            foreach (var pair in _destroys.ToArray())
            {
                if (pair.Value <= Time.time)
                {
                    _destroys.Remove(pair);
                    if (pair.Key)
                        DestroyNow(pair.Key);
                }
            }
            _objects.RemoveAll(go => go._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);
            if (_quitRequested)
                Quit();
        }

        /// <summary>Sends OnApplicationPause(paused) to the scripts, as the device does when the app goes to the background and back.</summary>
        public static void Pause(bool paused)
        {
            CallAll(h => h.OnApplicationPause, new object[] { paused }, false);
        }

        /// <summary>Sends OnApplicationQuit, saves PlayerPrefs and destroys every object, as the engine does when the app ends.</summary>
        public static void Quit()
        {
            if (HasQuit)
                return;
            CallAll(h => h.OnApplicationQuit, null, false);
            PlayerPrefs.Save();
            foreach (var go in _objects.ToArray())
            {
                if (go && go.transform.parent == null)
                    DestroyNow(go);
            }
            HasQuit = true;
        }

        internal static void RequestQuit()
        {
            _quitRequested = true;
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            _behaviours.Add(behaviour);
        }

        internal static IEnumerable<GameObject> Objects()
        {
            return _objects.Where(go => go.IsLive).ToArray();
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var go in Objects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (var c in go._components.ToArray())
                {
                    if (type.IsInstanceOfType(c))
                        yield return c;
                }
            }
        }

        internal static IEnumerable<Object> AllObjects()
        {
            foreach (var go in _objects.ToArray())
            {
                if (go._destroyed)
                    continue;
                yield return go;
                foreach (var c in go._components.ToArray())
                    yield return c;
            }
            foreach (var asset in _resources.Values.ToArray())
            {
                if (!(asset is GameObject))
                    yield return asset;
            }
        }

        // lifecycle: brings the scripts of the object and its children in line with their active and enabled state
        internal static void Refresh(GameObject go)
        {
            if (_suspend > 0)
                return;
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour b)
                    Refresh(b);
            }
            foreach (var child in go.transform._children.ToArray())
                Refresh(child.gameObject);
        }

        internal static void Refresh(MonoBehaviour b)
        {
            if (_suspend > 0 || b._destroyed)
                return;
            var go = b.gameObject;
            var active = !b._dying && go.IsLive && go.activeInHierarchy;
            if (active && !b._awoken)
            {
                b._awoken = true;
                Call(b, HooksOf(b).Awake, null);
                active = !b._dying && go.IsLive && go.activeInHierarchy;
            }
            var on = active && b.enabled;
            if (on && !b._on)
            {
                b._on = true;
                Call(b, HooksOf(b).OnEnable, null);
            }
            else if (!on && b._on)
            {
                b._on = false;
                Call(b, HooksOf(b).OnDisable, null);
            }
            if (!active)
                StopCoroutines(b, null);
        }

        internal static void Call(MonoBehaviour b, MethodInfo method, object[] args)
        {
            if (method == null)
                return;
            try
            {
                var result = method.Invoke(b, args);
                // Any hook that returns an IEnumerator starts a coroutine here; Unity allows this
                // for Start but reports an error for hooks such as Awake or Update.
                if (result is IEnumerator routine)
                    StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // frame callbacks go to started scripts; pause and quit to every enabled one
        private static void CallAll(Func<Hooks, MethodInfo> hook, object[] args, bool startedOnly = true)
        {
            foreach (var b in _behaviours.ToArray())
            {
                if (b._on && (b._started || !startedOnly))
                    Call(b, hook(HooksOf(b)), args);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static Hooks HooksOf(MonoBehaviour b)
        {
            var type = b.GetType();
            if (!_hooks.TryGetValue(type, out var hooks))
                _hooks[type] = hooks = new Hooks(type);
            return hooks;
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            _destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go._dying)
                    return;
                var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
                foreach (var g in all)
                    g._dying = true;
                foreach (var g in all)
                {
                    foreach (var b in g._components.OfType<MonoBehaviour>().ToArray())
                        Finish(b);
                }
                go.transform.parent?._children.Remove(go.transform);
                go.transform._parent = null;
                foreach (var g in all)
                {
                    foreach (var c in g._components)
                        c._destroyed = true;
                    g._destroyed = true;
                }
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy its GameObject instead.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    b._dying = true;
                    Finish(b);
                }
                c.gameObject._components.Remove(c);
                c._destroyed = true;
            }
            else
                obj._destroyed = true;
        }

        private static void Finish(MonoBehaviour b)
        {
            Refresh(b);
            if (b._awoken)
                Call(b, HooksOf(b).OnDestroy, null);
            StopCoroutines(b, null);
            CancelInvokes(b, null);
        }

        // Instantiate: copies the object with its components and children; references inside the copied tree point at the copies
        internal static Object Clone(Object original, Transform parent)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)go == null)
                return original.Copy();
            var map = new Dictionary<Object, Object>();
            _suspend++;
            GameObject copy;
            try
            {
                copy = CopyTree(go, map);
                foreach (var pair in map.ToArray())
                {
                    if (pair.Key is Component from && !(from is Transform))
                        CopyFields(from, (Component)pair.Value, map);
                }
            }
            finally
            {
                _suspend--;
            }
            copy.name = go.name + "(Clone)";
            if (parent != null)
                copy.transform.SetParent(parent, false);
            Refresh(copy);
            return map[original];
        }

        private static GameObject CopyTree(GameObject from, Dictionary<Object, Object> map)
        {
            var to = new GameObject(from.name);
            to.tag = from.tag;
            to.layer = from.layer;
            to._activeSelf = from._activeSelf;
            map[from] = to;
            if (from.transform is RectTransform)
            {
                to.AddComponent<RectTransform>();
                CopyFields(from.transform, to.transform, map);
            }
            to.transform.localPosition = from.transform.localPosition;
            to.transform.localRotation = from.transform.localRotation;
            to.transform.localScale = from.transform.localScale;
            map[from.transform] = to.transform;
            foreach (var c in from._components.Skip(1))
            {
                var component = (Component)Activator.CreateInstance(c.GetType(), true);
                to.Attach(component);
                if (c is Behaviour behaviour)
                    ((Behaviour)component).enabled = behaviour.enabled;
                map[c] = component;
            }
            foreach (var child in from.transform._children)
                CopyTree(child.gameObject, map).transform.SetParent(to.transform, false);
            return to;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Transform); type = type.BaseType)
            {
                // the game's scripts keep what the engine serializes; a stand-in library's component keeps all its state
                var script = type.Assembly.GetName().Name == "Assembly-CSharp";
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
                        continue;
                    if (!script)
                        field.SetValue(to, Remap(field.GetValue(from), map, 0));
                    else if (!field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && Serialized(field.FieldType))
                        field.SetValue(to, Remap(field.GetValue(from), map, 0));
                }
            }
        }

        private static bool Serialized(Type type)
        {
            if (type.IsArray)
                return type.GetArrayRank() == 1 && Serialized(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Serialized(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("UnityEngine"))
                || (!type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false));
        }

        // a copied value points into the copied tree; containers and serializable objects are copied, not shared
        private static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || depth > 10)
                return value;
            if (value is Object o)
                return map.TryGetValue(o, out var copy) ? copy : o;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++)
                    copy.SetValue(Remap(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            var type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    copy.Add(Remap(item, map, depth + 1));
                return copy;
            }
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false))
                return value;
            var clone = FormatterServices.GetUninitializedObject(type);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(clone, Remap(field.GetValue(value), map, depth + 1));
            }
            return clone;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            foreach (var c in _coroutines)
            {
                if (c._owner == owner && (which == null || which == c || which == c._routine))
                    c._done = true;
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (!c._done && !c._owner)
                    c._done = true;
                if (c.AtEndOfFrame == endOfFrame && c.Ready)
                    c.Step();
            }
            _coroutines.RemoveAll(c => c._done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            _invokes.Add(new Invocation { Owner = owner, Method = methodName, At = Time.time + time, Repeat = repeatRate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            foreach (var i in _invokes)
            {
                if (i.Owner == owner && (methodName == null || i.Method == methodName))
                    i.Done = true;
            }
        }

        internal static AsyncOperation LoadScene(string name, LoadSceneMode mode)
        {
            if (!_scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var load = new SceneLoad { Name = name, Mode = mode, Operation = new AsyncOperation() };
            _loads.Add(load);
            return load.Operation;
        }

        internal static bool IsLoading
        {
            get { return _loads.Count > 0; }
        }

        private static void RunSceneLoads()
        {
            foreach (var load in _loads.ToArray())
            {
                if (!load.Operation.allowSceneActivation)
                    continue;
                _loads.Remove(load);
                if (load.Mode == LoadSceneMode.Single)
                {
                    foreach (var go in Objects())
                    {
                        if (go.transform.parent == null && !go._dontDestroy)
                            DestroyNow(go);
                    }
                    _objects.RemoveAll(go => go._destroyed);
                    ActiveScene = load.Name;
                }
                var first = _objects.Count;
                _suspend++;
                try
                {
                    _scenes[load.Name]();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    _suspend--;
                }
                foreach (var go in _objects.Skip(first).ToArray())
                {
                    foreach (var b in go._components.OfType<MonoBehaviour>().ToArray())
                        Refresh(b);
                }
                load.Operation._done = true;
            }
        }

        private sealed class SceneLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        private sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
            public float Repeat;
            public bool Done;

            public void Run()
            {
                if (Done || !Owner)
                {
                    Done = true;
                    return;
                }
                if (Time.time < At)
                    return;
                MethodInfo method = null;
                for (var type = Owner.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (Repeat > 0f)
                    At += Repeat;
                else
                    Done = true;
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + Owner.GetType().Name + "." + Method + " couldn't be called.");
                    Done = true;
                    return;
                }
                Call(Owner, method, null);
            }
        }

        private sealed class Hooks
        {
            public readonly MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit;

            public Hooks(Type type)
            {
                Awake = Find(type, "Awake");
                OnEnable = Find(type, "OnEnable");
                Start = Find(type, "Start");
                Update = Find(type, "Update");
                LateUpdate = Find(type, "LateUpdate");
                FixedUpdate = Find(type, "FixedUpdate");
                OnDisable = Find(type, "OnDisable");
                OnDestroy = Find(type, "OnDestroy");
                OnApplicationPause = Find(type, "OnApplicationPause", typeof(bool));
                OnApplicationQuit = Find(type, "OnApplicationQuit");
            }

            private static MethodInfo Find(Type type, string name, params Type[] parameters)
            {
                for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                    if (method != null)
                        return method;
                }
                return null;
            }
        }
    }
}
