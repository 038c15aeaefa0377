/*
 * Reads keyboard and mouse: each UpdateInputType first polls keys through UpdateKeys, then returns
 * one new InputInfo by priority. Held A (LEFT) comes first, then held D (RIGHT), then one-shot
 * jump, attack and shoot; otherwise it returns NONE. Each result is also pushed to
 * InputInfoUpdated subscribers. The IInputController action methods do nothing here, so all input
 * comes from polling.
 */
using System;
using UnityClient;
using UnityEngine;
using UnityClient.Unsorted;

namespace QuaneRel.InputSystem
{
    public class PCController : IInputController, IDestoyable
    {

        private Action<InputInfo> _inputInfoUpdated;

        public event Action<InputInfo> InputInfoUpdated
        {
            add { _inputInfoUpdated += value; }
            remove { _inputInfoUpdated -= value; }
        }

        /// <summary>
        /// The move flags stay true while a key is held; _jump, _attack and _shoot are cleared once
        /// reported.
        /// </summary>
        private bool _moveLeft;
        private bool _moveRight;
        private bool _attack;
        private bool _shoot;
        private bool _jump;
        private InputInfo _inputInfo;

        public InputInfo UpdateInputType()
        {
            UpdateKeys();

            // A held A wins over D; while either key is held the one-shot flags wait, so a click
            // made then is reported after the key is released.
            if (_moveLeft)
            {
                _inputInfo = new InputInfo(InputType.LEFT, 0.0f);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }

            if (_moveRight)
            {
                _inputInfo = new InputInfo(InputType.RIGHT, 0.0f);
                if (_inputInfoUpdated != null)
                {
                    _inputInfoUpdated(_inputInfo);
                }
                return _inputInfo;
            }

            if (_jump)
            {
                _jump = false;
                _inputInfo = new InputInfo(InputType.UP);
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

            _inputInfo = new InputInfo(InputType.NONE);
            if (_inputInfoUpdated != null)
            {
                _inputInfoUpdated(_inputInfo);
            }
            return _inputInfo;
        }

        private float pressLeftDuration;
        private float pressRightDuration;

        /// <summary>
        /// GetKeyDown and GetKeyUp are true only for one frame, so this must run every frame or a
        /// release is missed and movement stays on.
        /// </summary>
        private void UpdateKeys()
        {
            if (Input.GetKeyDown(KeyCode.A))
            {
                _moveLeft = true;
            }

            if (Input.GetKeyUp(KeyCode.A))
            {
                _moveLeft = false;
                pressLeftDuration = 0.0f;
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                _moveRight = true;
            }

            if (Input.GetKeyUp(KeyCode.D))
            {
                _moveRight = false;
                pressRightDuration = 0.0f;
            }

            // Jump fires when Space is released, not when it is pressed.
            if (Input.GetKeyUp(KeyCode.Space))
            {
                _jump = true;
            }

            if (Input.GetMouseButtonDown(0))
            {
                // Left click queues an attack and right click queues a shoot.
                _attack = true;
            }

            if (Input.GetMouseButtonDown(1))
            {
                _shoot = true;
            }
        }

        public void Attack()
        {
        }

        public void Block(bool isBlocking)
        {

        }

        public void PrepareAttack()
        {
        }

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
