/*
 * Runs a delayed one-shot action through the wrapped object's coroutines. Schedule converts
 * milliseconds to seconds and starts a coroutine that waits and then invokes the action. Only the
 * latest scheduled coroutine is stored, so Stop cancels that one while earlier ones keep running.
 * StopAll and Destroy cancel every coroutine.
 */
using System;
using System.Collections;
using Uniject;
using UnityClient.Unsorted;
using UnityEngine;

namespace UnityClient.Common
{
    /// <summary>
    /// Timer fiber execute current action in pointed time
    /// </summary>
    public class ExecutionFiber : TestableComponent, IDestoyable
    {
        private IEnumerator _coroutine;

        public ExecutionFiber(TestableGameObject obj) : base (obj)
        {
            obj.name = "Execution fiber";
        }

        public void Schedule(Action action, float timeInMilliseconds)
        {
            // For example, 1500 ms becomes a 1.5-second wait.
            _coroutine = InternalSchedule(action, timeInMilliseconds * 0.001f);
            Obj.StartCoroutine(_coroutine);
        }
        
        private IEnumerator InternalSchedule(Action action, float timeInSec)
        {
            yield return new WaitForSeconds(timeInSec);
            action();
        }

        public void Stop()
        {
            if (_coroutine != null)
                Obj.StopCoroutine(_coroutine);
        }

        public void StopAll()
        {
            Obj.StopAllCoroutines();
        }

        public void Destroy()
        {
            Obj.StopAllCoroutines();
            Obj.Destroy();
        }
    }
}
