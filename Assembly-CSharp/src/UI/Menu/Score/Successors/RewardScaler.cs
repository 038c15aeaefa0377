/*
 * Makes a bound Vector3 bob after Start. Each Update adds the elapsed time to a phase and sets the
 * value to the captured rest value plus 1.2·sin(phase) on Y. That swings ±1.2 with a period of
 * about 6.28 seconds, and it never stops by itself.
 */
using UnityClient;
using UnityClient.Common;
using EZData;
using UnityEngine;

namespace UI.Menu.Score.Successors
{
    public class RewardScaler : ISuccessor, IUpdatable
    {
        public ISuccessor Successor { get; set; }
        const float SCALE_COEFF = 1.2f;

        EZData.Property<Vector3> _scaleProperty;
        float _delta;
        Vector3 _initialScale;
        bool _updated;

        /// <summary>
        /// The rest value is read from the property here, so SetData must precede Start.
        /// </summary>
        public void SetData(EZData.Property<Vector3> scaleProperty)
        {
            _scaleProperty = scaleProperty;
            _initialScale = _scaleProperty.GetValue();
        }

        public void Start()
        {
            _updated = true;
        }

        public void Update()
        {
            if (!_updated)
            {
                return;
            }
            _delta += Time.deltaTime;
            _scaleProperty.SetValue(_initialScale + (Vector3.up * SCALE_COEFF * Mathf.Sin(_delta)));
        }
    }
}
