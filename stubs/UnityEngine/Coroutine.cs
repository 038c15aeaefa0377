// Stand-in for the engine's coroutines and yield instructions (stepped by EngineHost each frame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// EngineHost steps each Coroutine: Step runs the routine to its next yield, keeping nested
    /// IEnumerators on a stack, and records what it waits for; Ready then holds from a later frame,
    /// or in the same frame's end pass for WaitForEndOfFrame, once that wait is met.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _routine;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private int _frame;
        private float _until;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
            _stack.Push(routine);
        }

        internal bool AtEndOfFrame
        {
            get { return _wait is WaitForEndOfFrame; }
        }

        internal bool Ready
        {
            get
            {
                if (_done || Time.frameCount <= _frame)
                    return false;
                switch (_wait)
                {
                    case WaitForSeconds _:
                        return Time.time >= _until;
                    case Coroutine other:
                        return other._done;
                    case AsyncOperation operation:
                        return operation.isDone;
                    default:
                        return true;
                }
            }
        }

        // runs the routine up to its next yield; a nested IEnumerator runs inside it until it ends
        internal void Step()
        {
            while (!_done)
            {
                if (_stack.Count == 0)
                {
                    _done = true;
                    return;
                }
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    _done = true;
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = current;
                _frame = current is WaitForEndOfFrame ? Time.frameCount - 1 : Time.frameCount;
                if (current is WaitForSeconds seconds)
                    _until = Time.time + seconds._seconds;
                return;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool _done;

        public bool isDone
        {
            get { return _done; }
        }

        public float progress
        {
            get { return _done ? 1f : allowSceneActivation ? 0f : 0.9f; }
        }

        public bool allowSceneActivation { get; set; } = true;
    }
}
