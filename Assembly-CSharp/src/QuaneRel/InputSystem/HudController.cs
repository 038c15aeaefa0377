/*
 * Turns HUD button requests and single-finger swipes into InputInfo values, one per
 * UpdateInputType call. Shoot and Attack only set flags, and the next update consumes one of them.
 * Without a flag, the first touch's position is stored when it begins and compared with its end
 * position against GlobalVariables.SwypeDistance to choose UP, DOWN, RIGHT or LEFT. Each result is
 * a new InputInfo that is returned and also pushed to InputInfoUpdated subscribers; Block notifies
 * them at once.
 */
using System;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;

namespace QuaneRel.InputSystem
{
    public class HUDController : IInputController, IDestoyable
    {
        /// <summary>
        /// Backing delegate for the event; it is null with no subscribers, hence the null checks
        /// before each call.
        /// </summary>
        private Action<InputInfo> _inputInfoUpdated;

        public event Action<InputInfo> InputInfoUpdated
        {
            add { _inputInfoUpdated += value; }
            remove { _inputInfoUpdated -= value; }
        }

        private bool _attack;
        private bool _shoot;
        private Vector2 beginPosition;
        private InputInfo _inputInfo;

        public InputInfo UpdateInputType()
        {
            // Shoot is checked before attack, so if both are set in one frame the attack is
            // reported on the following call.
            if (_shoot)
            {
                _shoot = false;
                _inputInfo = new InputInfo(InputType.SHOOT);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }

            if (_attack)
            {
                _attack = false;
                _inputInfo = new InputInfo(InputType.ATTACK);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }

                return _inputInfo;
            }

            int touchCount = Input.touchCount;
            if (touchCount == 0)
            {
                _inputInfo = new InputInfo(InputType.NONE);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }

            // Only the first touch is read; other fingers are ignored.
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                    // Moved, Stationary and Canceled phases fall through and report NONE; the
                    // stored start stays until the next Began replaces it.
                    beginPosition = touch.position;
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                // calcInputType raises the event itself, so this path returns without notifying
                // again.
                return calcInputType(beginPosition, touch.position);
            }

            _inputInfo = new InputInfo(InputType.NONE);
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
            return _inputInfo;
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

        public void Block(bool useBlock)
        {
            // Notifies immediately instead of waiting for UpdateInputType, which overwrites
            // _inputInfo on its next call.
            _inputInfo = new InputInfo(useBlock ? InputType.BLOCK : InputType.UNBLOCK);
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
        }

        private InputInfo calcInputType(Vector2 beginPosition, Vector2 endPosition)
        {
            // Vertical swipes are tested first and need a distance strictly greater than
            // SwypeDistance; e.g. with SwypeDistance 100, (100,100) to (300,250) gives dy 150, so
            // it reports UP although dx is 200.
            if (endPosition.y - beginPosition.y > GlobalVariables.SwypeDistance)
            {
                _inputInfo = new InputInfo(InputType.UP);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }
            else if (beginPosition.y - endPosition.y > GlobalVariables.SwypeDistance)
            {
                _inputInfo = new InputInfo(InputType.DOWN);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }
            else if (endPosition.x - beginPosition.x > GlobalVariables.SwypeDistance)
            {
                _inputInfo = new InputInfo(InputType.RIGHT, 0.0f);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }
            else if (beginPosition.x - endPosition.x > GlobalVariables.SwypeDistance)
            {
                _inputInfo = new InputInfo(InputType.LEFT, 0.0f);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }

            _inputInfo = new InputInfo(InputType.NONE);
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
            return _inputInfo;
        }

        /// <summary>
        /// Reset, Configure and Destroy, like PrepareAttack, have no effect in this controller.
        /// </summary>
        public void Reset()
        {
        }

        public void Configure(NGUIJoystick joystick)
        {
        }

        public void Destroy()
        {
        }
    }
}
