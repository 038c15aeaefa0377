/*
 * Shows notices one after another in one of two modes. In Move mode each Enqueue restarts a
 * per-frame update. That update holds a lone notice at the start point for two seconds and slides
 * notices up 3 units a frame. It starts the next waiting notice once the previous one has risen
 * close to a spawn point 60 units above the start, and releases each notice that reaches the end
 * height. In Freeze mode notices appear at the start point one at a time, each for 40 frames, and
 * each released notice goes back to its pool through HandleRelease.
 */
using System;
using System.Collections.Generic;
using SimpleLogger;
using UniRx;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace Match.TextCallbacks {
    public class TextCallbackQueue {
        private readonly Vector3 _initialPosition;
        private readonly Vector3 _endPosition;
        private readonly Vector3 _positionForNextCallbackSpawn;
        public enum CallbackType {
            Move,
            Freeze
        }

        private float _counter;
        /// <summary>
        /// Waiting notices. In Move mode the head can also be in _movingCallbacks while it rises
        /// toward the spawn point.
        /// </summary>
        private readonly Queue<ITextCallback> _callbacks = new Queue<ITextCallback>();
        private readonly float _delta = 3;
        /// <summary>
        /// Notices that are currently rising, oldest first.
        /// </summary>
        private readonly Queue<ITextCallback> _movingCallbacks = new Queue<ITextCallback>();
        private readonly CallbackType _type;
        private IDisposable _disposable = UniRx.Disposable.Empty;

        public TextCallbackQueue(Vector3 initialPosition, Vector3 endPosition, CallbackType type) {
            _initialPosition = initialPosition;
            _endPosition = endPosition;
            // A start y of 0 puts the spawn point at y 60. A head rising 3 units a frame passes
            // the 4-unit check at y 57, after 19 frames, and the next notice then starts.
            _positionForNextCallbackSpawn = _initialPosition + Vector3.up * 60;
            _type = type;
        }

        public void Enqueue(ITextCallback textCallback) {
            _callbacks.Enqueue(textCallback);
            Logger.Log();
            
            if(_type == CallbackType.Move)
            {
                // Disposing the old subscription first keeps a single per-frame update running,
                // however many notices are enqueued.
                _disposable.Dispose();
                _disposable = Observable.EveryUpdate().Subscribe((_) => { UpdateMoveType(); });
            }

            // A Freeze notice waits while an earlier one is shown; its turn comes when that one's
            // timer fires.
            if (_type == CallbackType.Freeze && _callbacks.Count == 1)
            {
                ShowFreezeType();
            }
        }

        private void UpdateMoveType()
        {
            if (_callbacks.Count == 0 && _movingCallbacks.Count == 0)
            {
                // Stops the per-frame update once all notices are gone; the next Enqueue starts it
                // again.
                _disposable.Dispose(); return;
            }
            
            if (_callbacks.Count == 1 && _movingCallbacks.Count == 0)
            {
                // Counts the seconds a lone notice has waited. Up to 2 seconds it is pinned at the
                // start point; after that it begins rising and the count restarts.
                _counter += Time.deltaTime;
                if (_counter <= 2)
                {
                    _callbacks.Peek().LocalPosition = _initialPosition;
                }
                else
                {
                    _movingCallbacks.Enqueue(_callbacks.Peek());
                    _counter = 0f;
                }
            }

            if (_callbacks.Count > 1) {
                // When other notices are waiting there is no hold: the head starts rising at once
                // if nothing is moving yet.
                _counter = 0f;

                if (_movingCallbacks.Count == 0) 
                    _movingCallbacks.Enqueue(_callbacks.Peek());
            }

            if (_callbacks.Count > 0) {
                // The head has come within 4 units of the spawn point or passed it. It leaves the
                // waiting queue but keeps rising in the moving queue, and the next waiting notice
                // starts from the start point.
                if (_positionForNextCallbackSpawn.y - _callbacks.Peek().LocalPosition.y < 4 ||
                    _callbacks.Peek().LocalPosition.y > _positionForNextCallbackSpawn.y) {
                    Logger.Log("Spawn point");
                    _callbacks.Dequeue();
                    if (_callbacks.Count > 0) {
                        _callbacks.Peek().LocalPosition = _initialPosition;
                        _movingCallbacks.Enqueue(_callbacks.Peek());
                    }
                }
            }

            if (_movingCallbacks.Count > 0) {
                foreach (var callback in _movingCallbacks) {
                    callback.LocalPosition += Vector3.up * _delta;
                }

                // Only the oldest moving notice is tested, so at most one notice is released per
                // frame.
                if (_endPosition.y - _movingCallbacks.Peek().LocalPosition.y < 4) {
                    Logger.Log("Release callback");
                    _movingCallbacks.Peek().HandleRelease();
                    _movingCallbacks.Dequeue();
                }
            }
        }

        /// <summary>
        /// The head is shown at the start point and released 40 frames later; the next one waiting is
        /// then shown in its turn.
        /// </summary>
        private void ShowFreezeType()
        {
            _callbacks.Peek().LocalPosition = _initialPosition;
            _disposable = Observable.TimerFrame(40).Subscribe((_) =>
            {
                Logger.Log("callback handle release");
                // Handles the case where Clear emptied the queue before the timer fired.
                if (_callbacks.Count > 0)
                {
                    _callbacks.Peek().HandleRelease();
                    _callbacks.Dequeue();
                }
                _disposable.Dispose();
                if (_callbacks.Count > 0) ShowFreezeType();
            });
        }
        
        public void Update() {
        }

        public void Clear() {
            // Each release returns the notice to its pool. A running update or timer is not
            // disposed here; the update stops itself on empty queues, and the timer's check skips
            // the release.
            foreach (var callback in _callbacks) {
                callback.HandleRelease();
            }

            _callbacks.Clear();

            foreach (var movingCallback in _movingCallbacks) {
                movingCallback.HandleRelease();
            }

            _movingCallbacks.Clear();

            _counter = 0;
        }
    }
}
