/*
 * Base for hero movement controllers. Configure stores the transform and derives a rotation
 * sensitivity from the player's control settings. RotationSpeed doubles that value, and each
 * UpdateLocalMovement call eases CurrentSpeed a quarter of the way toward ExpectedSpeed.
 * Subclasses supply UpdateRotation, and Clear zeroes both speeds and the angle.
 */
using UnityClient;
using UnityClient.Heroes.Controllers;
using UnityEngine;
using Uniject;

namespace QuaneRel.Heroes.Controllers
{
    public abstract class AbstractHeroMoveController
    {
        private const float speedCoeff = 0.25f;
        private const float rotationSpeed = 2f;

        protected ITransform _heroTr;
        private float _rotationSensitivity = 0;

        protected abstract void UpdateRotation();

        protected AbstractHeroMoveController()
        {
        }
        
        public float CurrentSpeed { get; set; }

        public float ExpectedSpeed { get; set; }

        public float CurrentRotationAngle { get; protected set;}

        protected float RotationSpeed
        {
            get
            {
                // Stays 0 until Configure runs, because the sensitivity field starts at 0.
                return rotationSpeed * _rotationSensitivity;
            }
        }

        public virtual void Configure(ITransform heroTr) 
        {
            _heroTr = heroTr;
            // Maps ControlSensitivity from the range 1..SensitivityMax onto 10..90, clamped by
            // InverseLerp, then applies the multiplier; with a max of 10 and a setting of 5.5 the
            // fraction is 0.5, giving 50 before the multiplier.
            _rotationSensitivity = Mathf.Lerp(10, 90, Mathf.InverseLerp(1f , (float)SettingsDataSerializer.Instance.SettingsData.SensitivityMax, (float)SettingsDataSerializer.Instance.SettingsData.ControlSensitivity)) 
                * FuseboxxManager.Instance.GetSensitivityMultiplier();
        }

        public virtual void UpdateLocalMovement()
        {
            // Each call closes 25% of the remaining gap, so speeds starting at 0 toward 8 run 2,
            // then 3.5, then 4.625.
            CurrentSpeed = Mathf.Lerp(CurrentSpeed, ExpectedSpeed, speedCoeff);
        }

        public void Clear()
        {
            CurrentSpeed = 0;
            ExpectedSpeed = 0;
            CurrentRotationAngle = 0;
        }
    }
}
