/*
 * A particle effect that exposes an inspector-assigned Animator through a read-only property.
 */
using UnityClient.AbilitySystem;
using UnityEngine;
using UnityClient;
using UnityClient.Heroes.Models;

namespace QuaneRel.Abilities
{
    public class AnimatedParticle : UnityParticle
    {
        [SerializeField]
        private Animator _animator;

        public Animator Animator { get { return _animator; } }
    }
}
