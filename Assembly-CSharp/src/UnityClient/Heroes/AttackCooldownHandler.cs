using UnityEngine;

namespace UnityClient.Heroes
{
    /// <summary>
    /// Minimum time between two attacks of the local hero.
    /// </summary>
    public class AttackCooldownHandler
    {
        private readonly float _cooldownTime;
        private float _lastAttackTime = float.MinValue;

        /// <summary>
        /// cooldownTime is in seconds.
        /// </summary>
        public AttackCooldownHandler(float cooldownTime)
        {
            _cooldownTime = cooldownTime;
        }

        public bool IsCooldown
        {
            get { return Time.time - _lastAttackTime < _cooldownTime; }
        }

        public void StartAttack()
        {
            _lastAttackTime = Time.time;
        }
    }
}
