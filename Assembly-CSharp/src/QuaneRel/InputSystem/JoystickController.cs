/*
 * Converts an NGUIJoystick position into one reused InputInfo. Horizontal deflection beyond a dead
 * zone becomes LEFT or RIGHT with an angle scaled by Settings.MaxAngle. Vertical deflection beyond
 * its own dead zone becomes Forward or Backward movement with a speed coefficient. Configure must
 * run before UpdateInputType: it stores the joystick, hooks its press, release and initialized
 * events, and computes the thresholds from player settings and FuseboxxManager values; Destroy
 * unhooks those events. Each change is pushed to InputInfoUpdated subscribers as the same mutable
 * object.
 */
using System;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;

namespace QuaneRel.InputSystem
{ 
    public class JoystickController : IInputController, IDestoyable
    {
        private bool _attack;
        private bool _shoot;
        /// <summary>
        /// One instance is mutated and sent for every report, so a subscriber that keeps the
        /// reference sees later updates.
        /// </summary>
        private readonly InputInfo _inputInfo = new InputInfo();

        public JoystickController()
        {
        }

        /// <summary>
        /// Injected; read for MaxAngle and the forward and backward thresholds once the stick
        /// leaves a dead zone.
        /// </summary>
        [Inject]
        public ControllerSettings Settings { get; set; }

        /// <summary>
        /// _turnSpeed scales horizontal deflection. Each axis's dead zone is a minimum plus a
        /// coefficient times the square of the other axis.
        /// </summary>
        private float _turnSpeed;
        private float _thresXcoef;
        private float _thresYcoef;
        private float _thresXmin;
        private float _thresYmin;
        private int _strikeNumber = 1;

        private NGUIJoystick _joystick;

        public void Configure(NGUIJoystick joystick)
        {
            _joystick = joystick;
            _joystick.OnPressed += joystick_OnPressed;
            _joystick.OnReleased += joystick_OnReleased;
            InitParameters();
            // Thresholds are computed now and again each time the joystick raises OnInitialized.
            _joystick.OnInitialized += InitParameters;
        }

        private void InitParameters()
        {
            // E.g. ControlTurnSpeed 80, device scale 1 and multiplier 1 give 80 * 1 / 100 * 1 =
            // 0.8.
            _turnSpeed = SettingsDataSerializer.Instance.SettingsData.ControlTurnSpeed
            * SettingsDataSerializer.Instance.CalcDeviceTurnSpeedScale() / 100.0f
            * FuseboxxManager.Instance.GetTurnSpeedMultiplier();

            // In this mode each dead zone widens as the other axis deflects; otherwise both dead
            // zones are fixed.
            if ((SettingsDataSerializer.Instance.SettingsData.JoystickType) > 0
                    ||
                    FuseboxxManager.Instance.GetJoystickHyperbolicThresholdForHidden())
            {
                float thresXmax = Mathf.Clamp(FuseboxxManager.Instance.GetJoystickMoveXThresholdMax(), 0, 100);
                float thresXmin = Mathf.Clamp(FuseboxxManager.Instance.GetJoystickMoveXThresholdMin(), 0, 100);
                // Reduces to (max - min) * _turnSpeed / 100; e.g. min 10, max 30, turn speed 0.8
                // give coefficient 0.16 and minimum 0.08, so at y = 1 the X threshold is 0.24, 30%
                // of 0.8. Equal or inverted bounds give a fixed threshold.
                _thresXcoef = (thresXmax > thresXmin) ? 1.0f / ((100.0f / (thresXmax - thresXmin)) / _turnSpeed) : 0.0f;
                _thresXmin = thresXmin / 100.0f * _turnSpeed;

                float thresYmax = Mathf.Clamp(FuseboxxManager.Instance.GetJoystickMoveYThresholdMax(), 0, 100);
                float thresYmin = Mathf.Clamp(FuseboxxManager.Instance.GetJoystickMoveYThresholdMin(), 0, 100);
                // Equals (max - min) / (100 * _turnSpeed²), so at |x| = _turnSpeed the Y threshold
                // reaches max/100; unlike X, the Y minimum is not scaled by turn speed.
                _thresYcoef = (thresYmax > thresYmin) ? 1.0f / ((100.0f / (thresYmax - thresYmin)) * _turnSpeed * _turnSpeed) : 0.0f;
                _thresYmin = thresYmin / 100.0f;
            }
            else
            {
                _thresXcoef = 0.0f;
                _thresXmin = Mathf.Clamp(FuseboxxManager.Instance.GetJoystickMoveXThresholdMin(), 0, 100) / 100.0f * _turnSpeed;
                _thresYcoef = 0.0f;
                _thresYmin = Mathf.Clamp(FuseboxxManager.Instance.GetJoystickMoveYThresholdMin(), 0, 100) / 100.0f;
            }
        }

        private void MakeSwipe(global::SwipeSide side)
        {
            // Swipe directions are mirrored: a right swipe sets U_ROTATION_LEFT, and any other side
            // sets U_ROTATION_RIGHT.
            _inputInfo.MovementType = side == global::SwipeSide.Right ? UnityClient.MovementType.U_ROTATION_LEFT : UnityClient.MovementType.U_ROTATION_RIGHT;
            _inputInfo.InputType = InputType.NONE;
            _inputInfo.SpeedCoef = 0.0f;
            _inputInfo.Angle = 0.0f;
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
        }

        private void joystick_OnPressed()
        {
            SimpleLogger.Logger.Log<JoystickController>("joystick_OnPressed");
            // Only the input type changes on press; movement fields keep their previous values
            // until the next update.
            _inputInfo.InputType = InputType.MOVE;
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
        }

        private void joystick_OnReleased()
        {
            SimpleLogger.Logger.Log<JoystickController>("joystick_OnReleased");
            _inputInfo.MovementType = MovementType.Stop;
            _inputInfo.InputType = InputType.NONE;
            _inputInfo.SpeedCoef = 0.0f;
            _inputInfo.Angle = 0.0f;
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
        }

        private Action<InputInfo> _inputInfoUpdated;

        public event Action<InputInfo> InputInfoUpdated
        {
            add { _inputInfoUpdated += value; }
            remove { _inputInfoUpdated -= value; }
        }

        public InputInfo UpdateInputType()
        {
            // A pending attack takes priority over stick movement and is consumed by this call.
            if (_attack)
            {
                SimpleLogger.Logger.Log<JoystickController>("UpdateInputType -> attack");
                _attack = false;
                _inputInfo.InputType = InputType.ATTACK;
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }
            var pos = _joystick.position;

            // E.g. minimum 0.08, coefficient 0.16 and pos.y 0.5 give 0.08 + 0.25 * 0.16 = 0.12.
            var thresholdX = _thresXmin + (pos.y * pos.y) * _thresXcoef;

            if (pos.x > -thresholdX && pos.x < thresholdX)
            {
                // Inside the horizontal dead zone there is no turn, but forward and backward
                // movement is still evaluated.
                _inputInfo.Angle = 0.0f;
                _inputInfo.InputType = InputType.NONE;
                UpdateMovementType(pos);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }
            else
            {
                // Remaps deflection so the threshold maps to 0 and _turnSpeed stays _turnSpeed;
                // e.g. turn speed 0.8, threshold 0.12, x 0.46 give 0.8 * 0.34 / 0.68 = 0.4, so
                // Angle is 0.4 * MaxAngle.
                pos.x = (_turnSpeed * (pos.x - Mathf.Sign(pos.x) * thresholdX)) / (_turnSpeed - thresholdX);
                if (pos.x < 0)
                {
                    _inputInfo.Angle = (pos.x) * Settings.MaxAngle;
                    _inputInfo.InputType = InputType.LEFT;
                    UpdateMovementType(pos);
                    if (_inputInfoUpdated != null)
                    {
                        _inputInfoUpdated(_inputInfo);
                    }
                    return _inputInfo;
                }
                else if (pos.x > 0)
                {
                    _inputInfo.Angle = (pos.x) * Settings.MaxAngle;
                    _inputInfo.InputType = InputType.RIGHT;
                    UpdateMovementType(pos);
                    if (_inputInfoUpdated != null)
                    {
                        _inputInfoUpdated(_inputInfo);
                    }
                    return _inputInfo;
                }
            }
            // Reached only when the remapped x is exactly zero, which needs a zero threshold and a
            // centred stick; no event is raised and the previous values stay.
            return _inputInfo;
        }

        private void UpdateMovementType(Vector2 joystickPos)
        {
            // A disabled joystick forces Stop and a zero angle, overriding any turn set just
            // before.
            if (!_joystick.enabled)
            {
                _inputInfo.Angle = 0.0f;
                _inputInfo.MovementType = MovementType.Stop;
                _inputInfo.SpeedCoef = 0.0f;
            }
            else
            {
                // The Y dead zone widens with the square of the horizontal deflection.
                var thresholdY = _thresYmin + (joystickPos.x * joystickPos.x) * _thresYcoef;
                if (joystickPos.y > -thresholdY && joystickPos.y < thresholdY)
                {
                    _inputInfo.MovementType = MovementType.Stop;
                    _inputInfo.SpeedCoef = 0.0f;
                }
                else
                {
                    // Remaps so the threshold maps to 0 and full deflection to 1; e.g. threshold
                    // 0.2 and y 0.6 give 0.4 / 0.8 = 0.5.
                    joystickPos.y = joystickPos.y -
                                    Mathf.Sign(joystickPos.y) * thresholdY;
                    joystickPos.y = (joystickPos.y) / (1.0f - thresholdY);

                    // The remapped value is then compared with the settings thresholds: values
                    // between -BackwardThreshold and ForwardThreshold stop, and the backward
                    // SpeedCoef is negative.
                    if (joystickPos.y >= Settings.ForwardThreshold)
                    {
                        _inputInfo.MovementType = MovementType.Forward;
                        _inputInfo.SpeedCoef = joystickPos.y;
                    }
                    if (joystickPos.y > -Settings.BackwardThreshold &&
                        joystickPos.y < Settings.ForwardThreshold)
                    {
                        _inputInfo.MovementType = MovementType.Stop;
                        _inputInfo.SpeedCoef = 0.0f;

                    }
                    if (joystickPos.y <= -Settings.BackwardThreshold)
                    {
                        _inputInfo.MovementType = MovementType.Backward;
                        _inputInfo.SpeedCoef = joystickPos.y;
                    }
                }
            }
        }

        public void Shoot()
        {
            _shoot = true;
        }

        public void Attack()
        {
            _attack = true;
        }

        public void PrepareAttack()
        {
        }

        /// <summary>
        /// Notifies at once; InputType stays BLOCK or UNBLOCK until the next UpdateInputType
        /// overwrites it.
        /// </summary>
        public void Block(bool isBlocking)
        {
            _inputInfo.InputType = isBlocking ? InputType.BLOCK : InputType.UNBLOCK;
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
        }

        /// <summary>
        /// Clears pending flags and every reported field, then notifies so subscribers see a
        /// stopped state.
        /// </summary>
        public void Reset()
        {
            _attack = false;
            _shoot = false;
            _inputInfo.MovementType = MovementType.Stop;
            _inputInfo.InputType = InputType.NONE;
            _inputInfo.SpeedCoef = 0.0f;
            _inputInfo.Angle = 0.0f;
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
        }

        /// <summary>
        /// Requires Configure to have run, since it unhooks from the stored joystick.
        /// </summary>
        public void Destroy()
        {
            _joystick.OnReleased -= joystick_OnReleased;
            _joystick.OnPressed -= joystick_OnPressed;
            _joystick.OnInitialized -= InitParameters;
        }
    }

    /// <summary>
    /// Values the joystick controller reads: MaxAngle multiplies the remapped horizontal
    /// deflection, and the two thresholds split the remapped vertical deflection into Forward, Stop
    /// and Backward.
    /// </summary>
    public class ControllerSettings
    {
        public ControllerSettings(float maxAngle, float forwardThreshold, float backwardThreshold)
        {
            MaxAngle = maxAngle;
            ForwardThreshold = forwardThreshold;
            BackwardThreshold = backwardThreshold;
        }

        public float MaxAngle { get; set; }

        public float ForwardThreshold { get; set; }

        public float BackwardThreshold { get; set; }
    }
}
