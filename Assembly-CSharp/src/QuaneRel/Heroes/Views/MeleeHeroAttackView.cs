using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    /// <summary>
    /// Attack view of a melee hero: attacks made within maxTimeBetweenStrikes of each other run
    /// through the strikes of a combo, 1 to 4 and then from 1 again.
    /// </summary>
    public class MeleeHeroAttackView : AbstractHeroAttackView
    {
        private const int STRIKES_COUNT = 4;

        private readonly float _maxTimeBetweenStrikes;
        private float _lastStrikeTime = float.MinValue;
        private int _strikeNumber;

        public MeleeHeroAttackView(float maxTimeBetweenStrikes)
        {
            _maxTimeBetweenStrikes = maxTimeBetweenStrikes;
        }

        public override void MakeAttack()
        {
            base.MakeAttack();

            _strikeNumber = Time.time - _lastStrikeTime <= _maxTimeBetweenStrikes && _strikeNumber < STRIKES_COUNT
                ? _strikeNumber + 1
                : 1;
            _lastStrikeTime = Time.time;
            _dummy.Animator.SetInteger("Strike", _strikeNumber);
        }
    }
}
