/*
 * Moves the local hero each frame and decides when a new transform snapshot is due for the
 * network. UpdateLocalMovement slerps the rotation toward the heading set by SetRotatationAngle,
 * then moves the character controller along its forward direction with a fixed downward step.
 * UpdateNetworkMovement works separately: it measures the real velocity from the position change
 * and replaces NetworkTransformData only when the throttle and change tests pass. Configure has to
 * run before either update, because it captures the starting rotation and the gravity step.
 * SetController has to run before UpdateLocalMovement.
 */
using System;
using QuaneRel.InGame;
using SimpleLogger;
using SlimMath;
using SlimMathExtensions;

using UnityEngine;

using Ninject;
using Uniject;

namespace QuaneRel.Heroes.Controllers
{
    public class LocalHeroMoveController : AbstractHeroMoveController
    {
        /// <summary>
        /// Minimum number of seconds between two snapshots; the default 0.1 allows at most about
        /// ten per second.
        /// </summary>
        public float LocalSendRate = 0.1f;

        private ICharacterController _controller;

        private float _rotationSensitivity;
        private Quaternion _toRotation;
        private Vector3 _moveDirection;
        public Vector3 Velocity { get; private set; }
        private readonly int _prepareAttackDelayFrames;
        private float _fromLastSend;

        private Vector3 _sentVelocity;
        private Quaternion? _sentRotation;

        public TransformData NetworkTransformData { get; private set; }

        private Vector3 _prevPos;

        public LocalHeroMoveController()
        {
            
        }

        public override void Configure(ITransform heroTr)
        {
            base.Configure(heroTr);
            _toRotation = _heroTr.Rotation;
            // The downward step is computed once from this frame's deltaTime; UpdateMove carries
            // the y value forward each frame, so for an upright hero it keeps this size.
            _moveDirection.y = -GlobalVariables.Gravity*Time.deltaTime;
        }

        public void SetController(ICharacterController controller)
        {
            _controller = controller;
            // Capsule sized for the hero: 0.6 tall with radius 0.17 and centre 0.38 up, so it
            // climbs steps of up to 0.15 and slopes of up to 50 degrees.
            _controller.StepOffset = 0.15f;
            _controller.SlopeLimit = 50;
            _controller.Center = Vector3.up * 0.38f;
            _controller.Radius = 0.17f;
            _controller.Height = 0.6f;
        }

        public void UpdateNetworkMovement()
        {
            Vector3 displacement = _heroTr.Position - _prevPos;
            // Velocity is the frame displacement divided by deltaTime; for example, 0.05 units in
            // a 0.02 s frame gives 2.5 units/s.
            Velocity = displacement / Time.deltaTime;
            // A squared displacement above 5, about 2.24 units in one frame, is treated as a jump
            // in position and reported as zero velocity.
            if (displacement.sqrMagnitude > 5f)
            {
                Velocity = Vector3.zero;
            }
            _prevPos = _heroTr.Position;

            
            // The timer is reset only when a snapshot is actually taken, so after 0.1 s every
            // later frame is tested until something has changed.
            _fromLastSend += Time.deltaTime;
            if (_fromLastSend > LocalSendRate)
            {
                Boolean velocityStop = Velocity.sqrMagnitude < 0.001f;
                // A snapshot is taken when velocity differs from the last sent one by more than
                // 0.1 units/s, when the hero was moving and has now stopped, when nothing has been
                // sent yet, or when the facing has turned more than 1 degree.
                if (
                    (_sentVelocity - Velocity).sqrMagnitude > 0.01f || 
                    (_sentVelocity.sqrMagnitude > 0.001f && velocityStop != false) ||
                    _sentRotation == null || Quaternion.Angle((Quaternion) _sentRotation, _heroTr.Rotation) > 1){
                    _fromLastSend = 0;
                    _sentVelocity = Velocity;
                    _sentRotation = _heroTr.Rotation;

                    NetworkTransformData = new TransformData(_heroTr.Position.ToSlimMathVector3(), _heroTr.Rotation.ToSlimMathQuaternion());
                }
            }

        }

        public override void UpdateLocalMovement()
        {
            base.UpdateLocalMovement();
            UpdateRotation();
            UpdateMove();
        }

        public void SetRotatationAngle(float angle)
        {
            // Half the input angle is added to the current yaw rather than to the previous target;
            // for example, angle 40 aims 20 degrees to the right of where the hero faces now.
            _toRotation = Quaternion.Euler(_heroTr.EulerAngles + Vector3.up * angle * 0.5f);
        }

        protected override void UpdateRotation()
        {
            // Each frame covers deltaTime times RotationSpeed of the remaining turn, so the turn
            // eases out as it nears the target.
            _heroTr.Rotation = Quaternion.Slerp(_heroTr.Rotation, _toRotation, Time.deltaTime * RotationSpeed);
            Vector3 cross = Vector3.Cross(_heroTr.Rotation*Vector3.forward, _toRotation*Vector3.forward);
            bool turnRight = cross.y > 0;

            float angle = Quaternion.Angle(_heroTr.Rotation, _toRotation);
            // The sign comes from the cross product's y component (positive means the target lies
            // to the right), and the remaining angle is scaled by 10; for example, 3 degrees left
            // to the right gives 30.
            CurrentRotationAngle = turnRight ? angle*10 : -angle*10;
            
            Logger.Log<LocalHeroMoveController>($"CurrentRotationAngle = {CurrentRotationAngle}, toRotation = {_toRotation},\n turnRight = {turnRight}, angle = {angle}");
        }

        private void UpdateMove()
        {
            // Forward motion is CurrentSpeed doubled, plus the kept vertical step along the hero's
            // up axis; Move takes a per-frame offset, hence the deltaTime factor.
            _moveDirection = _heroTr.TransformDirection(Vector3.up)*_moveDirection.y + _heroTr.ForwardDirection*CurrentSpeed*2;
            _controller.Move(_moveDirection*Time.deltaTime);
        }
    }
}
