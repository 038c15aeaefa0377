/*
 * Moves a bound Vector3 from a start position to an end position in about one second, driven by
 * outside Update calls. On arrival it starts its Successor, calls the finish callback and puts the
 * value back at the start position. Instant mode skips the motion and both callbacks and only
 * hands on to the Successor.
 */
using System;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using EZData;

namespace UI.Menu.Score.Successors
{
    public class ScoreRewardMover : Context, ISuccessor, IUpdatable
    {
        private const float MOVE_SPEED_COEF = 1f;
        private Action _moveFinished;
        private Action _moveStarted;
        float _delta = 0;
        Vector3 _endPos;
        Vector3 _startPos;
        private Property<Vector3> _positionProperty;
        private bool _instant;
        private bool _updated;

        public ISuccessor Successor { get; set; }

        public void SetData(Vector3 startPos, Vector3 endPos, Property<Vector3> positionProperty, Action moveStarted, Action moveFinished, bool instant = false)
        {
            _startPos = startPos;
            _endPos = endPos;
            _positionProperty = positionProperty;
            _moveFinished = moveFinished;
            _moveStarted = moveStarted;
            _instant = instant;
            _delta = 0;
        }

        public void Start()
        {
            if (!_instant)
            {
                _updated = true;
                // The start callback, and later the finish callback, are called without a null
                // check, so a non-instant mover needs both.
                _moveStarted();
            }
            else
            {
                if (Successor != null)
                {
                    Successor.Start();
                }
            }
        }

        public void Update()
        {
            if (!_updated)
            {
                return;
            }
            // Vector3.Lerp clamps the factor to the range 0 to 1. Once _delta passes 1 the value
            // equals the end position, and the distance test below, within about 0.03, is met.
            _positionProperty.SetValue(Vector3.Lerp(_startPos, _endPos, _delta));
            _delta += Time.deltaTime * MOVE_SPEED_COEF;
            if ((_endPos - _positionProperty.GetValue()).sqrMagnitude <= 0.001f)
            {
                if (Successor != null)
                {
                    Successor.Start();
                }

                // Going back to the start position leaves the mover ready to run again from the
                // same place.
                _positionProperty.SetValue(_startPos);
                _moveFinished();
                _updated = false;
            }
        }
    }
}
