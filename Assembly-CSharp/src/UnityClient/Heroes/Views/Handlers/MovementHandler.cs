/*
 * Turns and moves the local hero through an ICharacterController and mirrors speed and turning
 * into Animator parameters. Configure supplies the transform, animator and sensitivity. The Owner
 * setter subscribes to the Hero's death, respawn, 180-degree turn and reset streams, each of which
 * rewrites the shared target rotation _toRotation. Each Update eases CurSpeed toward Speed. Then,
 * for a local hero that is alive, not stunned and not under an active rotation assist, it slerps
 * toward _toRotation and moves forward. Configure and Owner must be set before Update, and
 * movement is applied only after SetController.
 */
using System;
using DG.Tweening;
using UnityClient.Heroes.Models;
using UnityEngine;
using Uniject;
using UniRx;
using UnityClient.Common;
using UnityClient.GameMatch;

namespace UnityClient.Heroes.Views.Handlers
{
    public class MovementHandler
    {
        private readonly RotationAssist _rotationAssist;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private IDisposable _rotate180DegDisposable = Disposable.Empty;
        /// <summary>
        /// Base turn rate; RotationSpeed multiplies it by the sensitivity computed in Configure.
        /// </summary>
        private const float _rotationSpeed = 2f;

        /// <summary>
        /// Fraction of the remaining gap that CurSpeed closes each Update. Example: Speed 4
        /// starting from CurSpeed 0 gives 1, 1.75 and 2.3125 over three frames.
        /// </summary>
        const float speedCoeff = 0.25f;
        float _delta;
        Hero _hero;
        /// <summary>
        /// Set on death and cleared on respawn; while true, Rotate does nothing.
        /// </summary>
        bool _cannotMove;
        private bool _updateEnabled = true;
        
        private float _angle;
        private Quaternion _startRotation;
        private ITransform _transform;
        private IAnimator _animator;
        private float _rotationSensitivity;
        private ICharacterController _controller;

        public MovementHandler(RotationAssist rotationAssist)
        {
            _rotationAssist = rotationAssist;
        }

        public RotationAssist RotationAssist
        {
            get { return _rotationAssist; }
        }

        public virtual Hero Owner
        {
            set
            {
                _hero = value;

                // Subscribed with +=; Clear removes this handler.
                _hero.OnRespawned += OnRespawned;

                // On death the target rotation freezes at the current one, movement stops and any
                // half turn is cancelled.
                _hero.IsDead.Where(v => v).Subscribe(_ =>
                {
                    _toRotation = _transform.Rotation;
                    _cannotMove = true;
                    ResetRotate180Deg();
                }).AddTo(_disposables);

                _rotationAssist.Configure(_hero);

                _rotationAssist.Finish.Subscribe(val => _toRotation = val).AddTo(_disposables);

                IsInRotation180 = false;
                // A half-turn request is ignored while dead or already turning. Otherwise it
                // records the start rotation, stops and disables the rotation assist, then steps
                // the target each frame in Rotate180DegUpdate.
                _hero.Rotate180Deg.Where(x => !_hero.IsDead.Value && !IsInRotation180)
                    .Subscribe(side =>
                {
                    _startRotation = _transform.LocalRotation;
                    _rotationAssist.Stop();
                    _rotationAssist.Enabled = false;
                    IsInRotation180 = true;
                    _rotate180DegDisposable =
                        Observable.EveryUpdate().Subscribe(t => Rotate180DegUpdate(side));
                }).AddTo(_disposables);

                _hero.ResetSpeed.Subscribe(_ => OnResetSpeed()).AddTo(_disposables);
                _hero.ResetRotation.Subscribe(_ => OnResetMovement()).AddTo(_disposables);
            }
        }

        void OnRespawned()
        {
            _toRotation = _hero.Transform.Rotation;
            _cannotMove = false;
        }

        void OnResetSpeed()
        {
            Speed = 0;
        }

        void OnResetMovement()
        {
            _toRotation = _hero.Transform.Rotation;
        }

        bool IsInRotation180 { get; set; }

        void Rotate180DegUpdate(int side)
        {
            // Each frame advances the target by side * 180 / FramesRotation180Deg degrees; for
            // example, 10 frames with side 1 move it 18 degrees per frame. The turn ends once the
            // dot product of the start rotation and the actual rotation drops to zero or below.
            _angle += (side * (180 / GlobalVariables.FramesRotation180Deg));
            _toRotation = _startRotation * Quaternion.Euler(0, _angle, 0);

            var dot = Quaternion.Dot(_startRotation, _transform.Rotation);
            if (dot <= 0)
            {
                ResetRotate180Deg();
            }
        }

        /// <summary>
        /// Ends a half turn: clears the angle, holds the current rotation, stops the per-frame
        /// update and re-enables the rotation assist.
        /// </summary>
        void ResetRotate180Deg()
        {
            _angle = 0;
            _toRotation = _transform.Rotation;
            _rotate180DegDisposable.Dispose();
            _rotationAssist.Enabled = true;
            IsInRotation180 = false;
        }

        public void Configure(ITransform transform, IAnimator animator)
        {
            _transform = transform;
            _animator = animator;
            _toRotation = _transform.Rotation;
            // Maps ControlSensitivity from the range 1 to SensitivityMax onto 10 to 90;
            // InverseLerp clamps, so values outside that range land on an end. Example:
            // SensitivityMax 10 and ControlSensitivity 5.5 give 0.5, so 50 before the sensitivity
            // multiplier.
            _rotationSensitivity = Mathf.Lerp(10, 90, Mathf.InverseLerp(1, SettingsDataSerializer.Instance.SettingsData.SensitivityMax,
                (float) SettingsDataSerializer.Instance.SettingsData.ControlSensitivity));
            _rotationSensitivity *= FuseboxxManager.Instance.GetSensitivityMultiplier();
            // The downward component is fixed here from gravity and this frame's deltaTime, and
            // Update reuses it as the vertical part of each move.
            _moveDirection.y = -GlobalVariables.Gravity*Time.deltaTime;
        }

        public void SetController(ICharacterController controller)
        {
            _controller = controller;
            _controller.StepOffset = 0.15f;
            _controller.SlopeLimit = 50;
            _controller.Center = Vector3.up * (0.38f);
            _controller.Radius = 0.17f;
            _controller.Height = 0.6f;
        }

        public bool CollisionDetected
        {
            set
            {
                // Does nothing until SetController has run.
                if (_controller != null)
                {
                    _controller.Enabled = value;
                }
            }
        }

        public void StartMoving()
        {
        }
        
        public void Move(float angle)
        {
            if (IsInRotation180)
            {
                return;
            }
            // The target yaw becomes the current yaw plus half the angle; for example, 40 aims 20
            // degrees further round. The call is ignored during a half turn.
            _toRotation = Quaternion.Euler(_transform.EulerAngles + Vector3.up * angle * 0.5f);
            _rotationAssist.Angle.Value = angle;
        }

        public void Jump()
        {
        }

        public void MegaJump()
        {
            _animator.SetBool("MegaJump", true);
        }

        public void StopMegaJump()
        {
            _animator.SetBool("MegaJump", false);
        }

        public void Push()
        {
            // A push while one is pending is ignored; otherwise it records an end time 0.3 seconds
            // ahead.
            if (_isPushed)
            {
                return;
            }

            _isPushed = true;
            _endPushTime = Time.time + 0.3f;
        }

        private Quaternion _toRotation;

        private Vector3 _moveDirection;
        private bool _isPushed;
        private float _endPushTime;

        private float _curSpeed;

        /// <summary>
        /// Setting CurSpeed updates the animator Speed parameter, the hero's speed and the rotation
        /// assist speed together.
        /// </summary>
        public float CurSpeed
        {
            private get { return _curSpeed; }
            set
            {
                _curSpeed = value;
                _animator.SetFloat("Speed", _curSpeed);
                _hero.ChangeUnitySpeed(_curSpeed);
                _rotationAssist.Speed.Value = _curSpeed;
            }
        }

        public float Speed { get; set; }

        void Rotate()
        {
            // Only the local, movable hero turns. Slerp clamps t to 1, so a large deltaTime *
            // RotationSpeed snaps to the target. Example: RotationSpeed 100 at 0.016 s gives 1.6,
            // a snap, while RotationSpeed 20 covers 32 percent of the gap.
            if (_hero.IsLocal && !_cannotMove)
            {
                SetAnimationRotation();
                _transform.Rotation = Quaternion.Slerp(_transform.Rotation, _toRotation, Time.deltaTime*RotationSpeed);
            }
        }

        private float _animatorRotation;

        public void SetAnimationRotation()
        {
            // The sign of the cross product's y gives the side of the target: positive means
            // turning right. The animator gets ten times the angle; for example, a 3 degree turn
            // gives 30 to the right and -30 to the left.
            var crossProduct = Vector3.Cross(_transform.Rotation*Vector3.forward, _toRotation*Vector3.forward);
            bool isRotateToRight = crossProduct.y > 0;
            var rotationAngleBetweenFramesAbsolute = Quaternion.Angle(_transform.Rotation, _toRotation);
            _animatorRotation = isRotateToRight? rotationAngleBetweenFramesAbsolute * 10: -rotationAngleBetweenFramesAbsolute * 10;

            _animator.SetFloat("Rotation", _animatorRotation);
        }
        
        public void SetAnimationRotation(Quaternion fromRotation, Quaternion toRotation)
        {
            // Takes the side from the current transform and the _toRotation field, not the
            // arguments, and the magnitude from the arguments' y difference times 20. The
            // parameter is written only when that difference is below 0.1.
            var crossProduct = Vector3.Cross(_transform.Rotation*Vector3.forward, _toRotation*Vector3.forward);
            bool isRotateToRight = crossProduct.y > 0;
            var rotationAngleBetweenFramesAbsolute = toRotation.eulerAngles.y - fromRotation.eulerAngles.y;
            _animatorRotation = isRotateToRight? rotationAngleBetweenFramesAbsolute * (20): -rotationAngleBetweenFramesAbsolute * (20);

            if (rotationAngleBetweenFramesAbsolute < 0.1f)  
                _animator.SetFloat("Rotation", _animatorRotation);
        }

        float RotationSpeed
        {
            get { return _rotationSpeed*_rotationSensitivity; }
        }

        public bool UpdateEnabled
        {
            set
            {
                _updateEnabled = value;
                // Disabling resets movement and zeroes Speed and Rotation, so the animator holds
                // no movement or turn values.
                if (!value)
                {
                    Reset();
                    _animator.SetFloat("Speed", 0);
                    _animator.SetFloat("Rotation", 0);
                }
            }
        }
        
        public void Update()
        {
            if (!_updateEnabled)
            {
                return;
            }
            // Speed easing also runs for remote heroes, so their animator speed follows Speed;
            // everything after this applies only to the local hero.
            CurSpeed = Mathf.Lerp(CurSpeed, Speed, speedCoeff);

            if (!_hero.IsLocal)
            {
                return;
            }

            // Heroes that are dead, stunned, movement-stunned or assist-driven neither turn nor
            // move this frame.
            if (_hero.IsDead.Value || _hero.Stunned || _hero.MovementStunned || _rotationAssist.Activate)
            {
                return;
            }

            Rotate();

            // The move vector is the stored vertical component along the hero's up axis plus
            // forward motion at twice CurSpeed, scaled by deltaTime when passed to the controller.
            _moveDirection = _transform.TransformDirection(Vector3.up)*_moveDirection.y + _transform.ForwardDirection*(CurSpeed*2);

            if (_controller != null)
            {
                _controller.Move(_moveDirection*Time.deltaTime);
            }
        }

        /// <summary>
        /// Zeroes both speeds; going through CurSpeed also updates the animator, hero and rotation
        /// assist. It then clears the jump flags and stops the rotation assist.
        /// </summary>
        public void Reset()
        {
            CurSpeed = 0;
            Speed = 0;
            _animator.SetBool("Jump", false);
            _animator.SetBool("MegaJump", false);
            _rotationAssist.Stop();
        }

        public void Clear()
        {
            // Unhooks the respawn handler and disposes the subscriptions collected in _disposables
            // by Owner.
            if (_hero != null)
            {
                _hero.OnRespawned -= OnRespawned;
            }
            _disposables.Clear();
        }
    }
}
