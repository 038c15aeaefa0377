// Stand-in for UniRx (reactive extensions for the engine): runs frame callbacks and coroutines on the engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// A scene-independent object whose Update and FixedUpdate step the callbacks the Observable factories register;
    /// an exception in one callback is logged and the others still run, as the engine does.
    /// </summary>
    public class MainThreadDispatcher : MonoBehaviour
    {
        private static MainThreadDispatcher _instance;

        private readonly List<Callback> _update = new List<Callback>();
        private readonly List<Callback> _fixedUpdate = new List<Callback>();

        private static MainThreadDispatcher Instance
        {
            get
            {
                if (_instance == null)
                {
                    var obj = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(obj);
                    _instance = obj.AddComponent<MainThreadDispatcher>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Calls the callback each frame of that kind, from the next one on, until the result is disposed.
        /// </summary>
        internal static IDisposable Register(FrameCountType frameCountType, Action callback)
        {
            var callback1 = new Callback(callback);
            (frameCountType == FrameCountType.FixedUpdate ? Instance._fixedUpdate : Instance._update).Add(callback1);
            return callback1;
        }

        internal static void StartRoutine(IEnumerator routine)
        {
            Instance.StartCoroutine(routine);
        }

        private void Update()
        {
            Run(_update);
        }

        private void FixedUpdate()
        {
            Run(_fixedUpdate);
        }

        private static void Run(List<Callback> callbacks)
        {
            callbacks.RemoveAll(c => c.Removed);
            foreach (var callback in callbacks.ToArray())
            {
                if (callback.Removed)
                {
                    continue;
                }
                try
                {
                    callback.Action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private class Callback : IDisposable
        {
            public Callback(Action action)
            {
                Action = action;
            }

            public Action Action { get; private set; }
            public bool Removed { get; private set; }

            public void Dispose()
            {
                Removed = true;
            }
        }
    }
}
