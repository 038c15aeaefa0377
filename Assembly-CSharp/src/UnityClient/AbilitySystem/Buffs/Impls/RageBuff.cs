/*
 * A rage buff that anchors the first particle to the hero and fires two of its nested particles on
 * the left and right wrist bones. Deactivation runs the base logic and then releases every nested
 * particle.
 */
using DG.Tweening;
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class RageBuff : BasicBuff
	{
		private UnityParticle[] _particles;
		private readonly Uniject.ITransform _leftHand;
		private readonly Uniject.ITransform _rightHand;

		public RageBuff(BasicBuffSettings sharedSettings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(sharedSettings, hero, particles, buffActivateAnimatorParameter)
		{
			if (Particles != null && Particles.Length > 0)
			{
				// Unity's GetComponentsInChildren includes the root's own component, so indices 1
				// and 2 are nested particles; Activate needs at least three entries.
				_particles = Particles[0].GetComponentsInChildren<UnityParticle>();
			}
			_leftHand = hero.Transform.FindChild("knight:Wrist_L");
			_rightHand = hero.Transform.FindChild("knight:Wrist_R");
		}

		internal override void Activate()
		{
			// base.Activate is not called here; the buff marks itself active directly.
			IsActive = true;
			if (Particles != null && Particles.Length > 0)
			{
				Particles[0].SetOwnerOrTarget(Owner.Transform.ToUnityTransform());
			}
			if (_particles != null)
			{
				_particles[1].Launch();
				_particles[1].SetOwnerOrTarget(_leftHand.ToUnityTransform());
				_particles[2].Launch();
				_particles[2].SetOwnerOrTarget(_rightHand.ToUnityTransform());
			}
		}

		internal override void Deactivate()
		{
			base.Deactivate();
			if (_particles != null)
			{
				foreach (var particle in _particles)
				{
					particle.Release();
				}
			}
		}
	}
}
