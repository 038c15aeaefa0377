/*
 * Flies a thrown object from a throw point toward a target, or toward a fixed point ahead of the
 * thrower. Throw arms a delay timer; when it fires, InternalStart places and turns the object and
 * starts a per-frame loop. Each frame the loop moves the object along the path and may raise
 * OnNetworkDealDamage, at most once per throw, early enough to cover the network round trip. When
 * progress passes 0.95 the loop ends and OnTargetReached fires. Clear cancels both a pending delay
 * and a running flight.
 */
using UniRx;
using UnityEngine;
using QuaneRel.Client;
using Uniject;
using System;
using UnityClient.GameMatch.ShootSystem;

namespace QuaneRel.Heroes.Shoot
{
    public class ThrowableController
    {
        private const float dist = 10;
        private const float small_distance = 9f;
        private readonly IThrowable _throwable;

        private IDisposable _delayDisposable = Disposable.Empty;
        private IDisposable _updateDisposable = Disposable.Empty;


        private IAimable _target;

        private float _distanceToTarget;

        private float _velocity;

        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private float _height;

        /// <summary>
        /// Fraction of the path covered. InternalStart resets it to 0, and it grows by _velocity
        /// each frame.
        /// </summary>
        private float _bezierDelta;

        private float _roundPing;

        private bool _damageSent;

        public Action<IThrowable, IAimable> OnTargetReached = delegate { };
        public Action<IAimable> OnNetworkDealDamage = delegate { };

        public ThrowableController(IThrowable throwable)
        {
            _throwable = throwable;
        }

        private Vector3 EndPosition
        {
            // Follows the live target, raised by half a unit, while the target and its transform
            // exist; otherwise uses the fixed point stored by Throw.
            get { return (_target != null && _target.Transform != null) ? _target.Position + Vector3.up * 0.5f : _endPosition; }
        }

        public bool IsCloseToTarget
        {
            get { return _bezierDelta > 0.95f; }
        }

        public void Throw(ITransform sender, IAimable target, ITransform throwPoint, float throwDelaySec)
        {
            _target = target;
            if (target == null)
            {
                // With no target the flight ends 10 units ahead of the sender, shifted by half a
                // unit on every axis.
                _endPosition = sender.Position + sender.Forward * dist + Vector3.one * 0.5f;
                SimpleLogger.Logger.Log<ThrowableController>("Throw -> sender " + ((UnityEngine.Transform)sender.ToUnityTransform()).name + ", target null, throwDelaySec = " + throwDelaySec, false);
            }
            else
            {
                SimpleLogger.Logger.Log<ThrowableController>("Throw -> sender " + ((UnityEngine.Transform)sender.ToUnityTransform()).name + "б target actorID = " + target.ActorId, false);
            }

            _damageSent = false;

            // Disposing the previous timer means a new Throw cancels any start that has not
            // happened yet.
            _delayDisposable.Dispose();

            _delayDisposable = Observable
                    .Timer(TimeSpan.FromSeconds(throwDelaySec))
                    .Subscribe(_ =>
                        {
                            // The throw point's position is read when the timer fires, not when
                            // Throw is called.
                            InternalStart(sender, throwPoint.Position);
                        });
        }

        private void InternalStart(ITransform sender, Vector3 startPos)
        {
            _throwable.Play();
            // This is a squared distance, so the threshold of 9 means 3 units. A target 2 units
            // away gives 4, which takes the flat, fastest branch.
            _distanceToTarget = (EndPosition - sender.Position).sqrMagnitude;
            if (_distanceToTarget < small_distance)
            {
                _height = 0;
                _velocity = _throwable.MaxVelocity;
            }
            else
            {
                _height = (sender.Position.y + EndPosition.y) / 2f;
                _velocity = _throwable.MinVelocity;
            }
            _startPosition = startPos;
            _throwable.Transform.Position = _startPosition;
            _throwable.Transform.LookAt(EndPosition);  // rotate
            _throwable.Transform.Rotate(Vector3.right, 270f);  // rotate

            _bezierDelta = 0;

            _updateDisposable.Dispose();

            _updateDisposable = Observable
                .EveryUpdate()
                .TakeWhile(x => !IsCloseToTarget && _throwable != null)
                .Subscribe(_ => InternalUpdate(), () =>
                {
                    OnTargetReached(_throwable, _target);
                });
        }

        private void InternalUpdate()
        {
            UpdateThrowablePosition();
            UpdateNetworkDealDamage();
        }

        private void UpdateThrowablePosition()
        {
            // The position is computed before progress is increased, so on the first frame the
            // object is drawn at the start point.
            _throwable.Transform.Position = BuildBezieLine(_startPosition, EndPosition, _height, _bezierDelta);
            _bezierDelta += _velocity;
        }

        private void UpdateNetworkDealDamage()
        {
            if (_damageSent) return;

            _roundPing = NetworkManager.Instance.Client.RoundTripTime * 0.001f; //(sec) 

            float distSquare = (EndPosition - _throwable.Transform.Position).sqrMagnitude;

            // _velocity divided by frame time is the path fraction per second; multiplied by the
            // path length it gives units per second, squared here. Example: a step of 0.02 at 0.02
            // s per frame is one path per second. A 10-unit path gives 100, or 90 after the 0.9
            // factor. With 2 units left the ratio is 4/90, about 0.044, which is below a 250 ms
            // ping squared (0.0625), so damage is sent.
            float maxDistFrame = (_velocity / Time.deltaTime) * (_velocity / Time.deltaTime) * (EndPosition - _startPosition).sqrMagnitude;
            maxDistFrame *= 0.9f;

            // Both sides are squared, so this compares the remaining flight time with the ping in
            // seconds.
            float frames = distSquare / maxDistFrame;

            // A throw without a target never sends a damage message.
            if (frames <= (_roundPing * _roundPing) && _target != null)
            {

                OnNetworkDealDamage(_target);
                _damageSent = true;
            }
        }

        public void Clear()
        {
            // Disposing the update subscription stops the loop before it completes, so
            // OnTargetReached is not raised for a cleared flight.
            _delayDisposable.Dispose();
            _updateDisposable.Dispose();
        }

        private Vector3 BuildBezieLine(Vector3 startPos, Vector3 needPos, float height, float delta)
        {
            // Each axis is blended linearly with the progress value: 0 gives the start, 1 the end
            // and 0.5 the midpoint.
            float newX = LinearInterpolation(startPos.x, needPos.x, delta);
            float newY = LinearInterpolation(startPos.y, needPos.y, delta);
            float newZ = LinearInterpolation(startPos.z, needPos.z, delta);
            return new Vector3(newX, newY, newZ);
        }

        private float LinearInterpolation(float p0, float p1, float t)
        {
            float newP = (1 - t) * p0 + t * p1;
            return newP;
        }

        private float UnLinearInterpolation(float p0, float p1, float p2, float t)
        {
            float newY = (float)((1 - t) * (1 - t) * p0 + 2 * t * (1 - t) * p1 + t * t * p2);
            return newY;
        }
    }
}
