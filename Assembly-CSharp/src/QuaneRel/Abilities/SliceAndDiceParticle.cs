/*
 * Exposes, read-only, an Animator set in the inspector for this ability particle.
 */
using UnityEngine;

namespace QuaneRel.Abilities
{
    public class SliceAndDiceParticle : AbilityParticle
    {
        [SerializeField] private Animator _animator;

        public Animator Animator
        {
            get { return _animator; }
        }
    }
}
