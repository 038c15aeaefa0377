/*
 * Reads single-finger swipes: the first touch's position is stored when it begins and classified
 * when it ends by comparing the travel with GlobalVariables.SwypeDistance. Each call returns a new
 * InputInfo; InputInfoUpdated subscribers are not invoked here, and the IInputController action
 * methods have no effect.
 */
using System;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;

namespace QuaneRel.InputSystem
{
    public class SwypeController : IInputController, IDestoyable
    {
        private Action<InputInfo> _inputInfoUpdated;

        public event Action<InputInfo> InputInfoUpdated
        {
            add { _inputInfoUpdated += value; }
            remove { _inputInfoUpdated -= value; }
        }

        private Vector2 _beginPosition;

        public InputInfo UpdateInputType()
        {
            int touchCount = Input.touchCount;
            if (touchCount == 0)
            {
                return new InputInfo(InputType.NONE);
            }

            Touch touch = Input.GetTouch(0);
            // Only the first touch is read; phases other than Began and Ended return NONE.
            if (touch.phase == TouchPhase.Began)
            {
                _beginPosition = touch.position;
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                return calcInputType(_beginPosition, touch.position);
            }

            return new InputInfo(InputType.NONE);
        }

        private InputInfo calcInputType(Vector2 beginPosition, Vector2 endPosition)
        {
            // Vertical travel is tested first, and each test needs a distance strictly greater
            // than SwypeDistance; e.g. with 100, a move of dx 200 and dy -150 gives DOWN.
            if (endPosition.y - beginPosition.y > GlobalVariables.SwypeDistance)
            {
                return new InputInfo(InputType.UP);
            }
            else if (beginPosition.y - endPosition.y > GlobalVariables.SwypeDistance)
            {
                return new InputInfo(InputType.DOWN);
            }
            else if (endPosition.x - beginPosition.x > GlobalVariables.SwypeDistance)
            {
                return new InputInfo(InputType.RIGHT, 0.0f);
            }
            else if (beginPosition.x - endPosition.x > GlobalVariables.SwypeDistance)
            {
                return new InputInfo(InputType.LEFT, 0.0f);
            }

            return new InputInfo(InputType.NONE);
        }

        public void Attack()
        {
        }

        public void Block(bool useBlock)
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
