/*
 * Flies a throwable from a start point towards a target, or without one towards a point ahead of
 * the sender, moving it each frame by a fixed fraction of the path. Start fixes the arc height and
 * speed from the distance, emits SendData once and follows every frame until progress passes 0.95.
 * On completion it may emit SendData again, then emits TargetReached. While a target exists the
 * end point is re-read each frame, so the throwable follows a moving target.
 */
using System;
using UnityClient.GameMatch.ShootSystem;
using SimpleLogger;
using Uniject;
using UnityEngine;
using UniRx;
using QuaneRel.Utils;
using QuaneRel.InGame;

namespace UnityClient.GameMatch.ShootSystem
{
    /// <summary>
    /// Class for moving Throwable Object
    /// </summary>
    public class ThrowableObjectMover
    {
        public Action CanSendDataAction;

        private readonly ITransform _throwable;
        private readonly TransformData _inititalTransformData;
        private readonly float _minVelocity;
        private readonly float _maxVelocity;
        private float _velocity;
        private bool _isArrow;

        private const float dist = 10f;
        private const float SMALL_DISTANCE = 9f;

        /// <summary>
        /// SendData fires once on start and again on completion, unless the in-flight timing check
        /// has already flagged the data as sent.
        /// </summary>
        private readonly ISubject<bool> _sendData = new Subject<bool>(); 
        private readonly ISubject<bool> _targetReached = new Subject<bool>();

        private IAimable _sender;
        private IAimable _target;

        float _distanceToTarget;

        public ThrowableObjectMover(ITransform throwable, TransformData inititalTransformData, float minVelocity
            , float maxVelocity, bool isArrow = false)
        {
            _throwable = throwable;
            _inititalTransformData = inititalTransformData;
            _minVelocity = minVelocity;
            _maxVelocity = maxVelocity;
            _isArrow = isArrow;
        }

        public ISubject<bool> SendData
        {
            get { return _sendData; }
        }

        public ISubject<bool> TargetReached
        {
            get { return _targetReached; }
        }

        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private float _height;

        private Vector3 EndPosition
        {
            get
            {
                // Aims half a unit above the target's position; when the target or its transform
                // is gone, it falls back to the point fixed by Start.
                return _target != null && _target.Transform != null
                    ? _target.Position + Vector3.up * 0.5f
                    : _endPosition;
            }
        }

        public void Start(IAimable sender, Vector3 startPos, IAimable target)
        {
            _target = target;

            if (target == null)
            {
                // Without a target, the end point is 10 units along the sender's forward, offset
                // by 0.5 on every axis. When a target is given, _endPosition keeps any earlier
                // value.
                _endPosition = sender.Position + sender.Transform.Forward * dist + Vector3.one * 0.5f;
            }

            InternalStart(sender, startPos);
        }

        private void InternalStart(IAimable sender, Vector3 startPos)
        {
            _sender = sender;
            // The squared distance is compared with 9, so the short case covers ends within 3
            // units.
            _distanceToTarget = (EndPosition - sender.Position).sqrMagnitude;

            if (_distanceToTarget < SMALL_DISTANCE)
            {
                _height = 0.0f;
                _velocity = _maxVelocity;
            }
            else
            {
                // Example: sender at height 0, end at height 1 and squared distance 100 give
                // height 0.5, and an arrow adds 100 * 0.033 = 3.3 for a total of 3.8.
                _height = (sender.Position.y + EndPosition.y) / 2f;
                if (_isArrow)
                {
                    _height += _distanceToTarget * 0.033f;
                }
                _velocity = _minVelocity;
            }

            _startPosition = startPos;
            _throwable.Position = _startPosition;

            _throwable.LookAt(EndPosition);
            _throwable.Rotate(Vector3.right, 270.0f);

            if (_isArrow)
            {
                // Arrows start far off at -1000 on each axis and first reach the path on the first
                // frame.
                _throwable.Position = Vector3.one * (-1000.0f);
                _throwable.Rotate(Vector3.left, 30.0f);
            }

            _bezierDelta = 0.0f;
            // SendData is raised before the first frame moves the throwable.
            _sendData.OnNext(true);

            var damageSent = false;
            float roundPing;
            // Each frame places the throwable at the current progress and then adds _velocity, so
            // velocity is progress per frame. At 0.05 the positions run 0, 0.05 and onwards, and
            // the loop stops once progress passes 0.95, after about 20 frames.
            Observable.EveryUpdate().TakeWhile(_ => !IsCloseToTarget && _throwable != null).Subscribe(_ =>
            {
                var newPosition = BuildBezieLine(_startPosition, EndPosition, _height, _bezierDelta);
                _throwable.Position = newPosition;

                _bezierDelta += _velocity;

                // RoundTripTime is scaled by 0.001, so 200 becomes 0.2, and the squared flight
                // estimate is compared with its square, 0.04.
                roundPing = NetworkManager.Instance.Client.RoundTripTime * 0.001f;
                var currentDistance = (EndPosition - _throwable.Position).sqrMagnitude;
                var currentVelocityPerSecond = _velocity / Time.deltaTime * (_velocity / Time.deltaTime);
                var timeOfFlight = currentDistance / currentVelocityPerSecond;

                if (timeOfFlight <= roundPing * roundPing)
                {
                    damageSent = true;
                }

                if (_isArrow)
                {
                    // Arrows keep pitching each frame by six times the current progress, in
                    // degrees.
                    _throwable.Rotate(Vector3.right, _bezierDelta * 6);
                }
            }, () =>
            {
                if (!damageSent)
                {
                    damageSent = true;

                    _sendData.OnNext(true);
                }

                _targetReached.OnNext(true);
            });
        }

        public void Update()
        {
        }

        public bool IsCloseToTarget
        {
            // True once progress exceeds 0.95, which ends the per-frame subscription.
            get { return _bezierDelta > 0.95f; }
        }

        private float _bezierDelta;

        private Vector3 BuildBezieLine(Vector3 startPos, Vector3 needPos, float height, float delta)
        {
            float newX = LinearInterpolation(startPos.x, needPos.x, delta);

            float newY = LinearInterpolation(startPos.y, needPos.y, delta);

            float newZ = LinearInterpolation(startPos.z, needPos.z, delta);

            return new Vector3(newX, newY, newZ);
        }

        private float LinearInterpolation(float p0, float p1, float t)
        {
            // Example: p0 2, p1 10 and t 0.25 give 4.
            float p = (1 - t) * p0 + t * p1;
            return p;
        }

        private float UnLinearInterpolation(float p0, float p1, float p2, float t)
        {
            // Quadratic Bezier with p1 as the control point; p0 0, p1 4, p2 0 and t 0.5 give 2.
            float p = (1 - t) * (1 - t) * p0 + 2 * t * (1 - t) * p1 + t * t * p2;
            return p;
        }
    }
}
