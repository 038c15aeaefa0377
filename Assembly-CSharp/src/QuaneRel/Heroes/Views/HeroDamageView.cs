/*
 * Plays hit feedback on a hero dummy: a blood effect for regular hits or a pooled particle for
 * ability hits. Either one is followed by the dummy's HandleDamage animator trigger. Configure
 * must run first, because it attaches the blood effect under the dummy's transform.
 */
using QuaneRel.Abilities;
using QuaneRel.Heroes.Dummies;
using UnityClient.AbilitySystem;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
	public class HeroDamageView : BasicHeroView
	{
		private readonly HitParticlesPool _pool;
		private BloodEffect _bloodEffect;

		public HeroDamageView(HitParticlesPool pool)
		{
			_pool = pool;
		}

		public override void Configure(HeroDummy dummy)
		{
			base.Configure(dummy);

			// If the Blood_Hit resource is missing, _bloodEffect stays null.
			var o = Resources.Load("GameEntities/FX/Blood_Hit");
			if (o != null)
			{
				var gameObject = GameObject.Instantiate(o) as GameObject;
				var parent = _dummy.Transform.ToUnityTransform();
				gameObject.transform.parent = parent;

				_bloodEffect = gameObject.GetComponent<BloodEffect>();
			}
		}

		private void ShowDamage()
		{
			_dummy.Animator.SetTrigger("HandleDamage");
		}

		public void ShowRegularDamage()
		{
			_bloodEffect.Play();
			ShowDamage();
		}

		public void ShowAbilityDamage(string abilityName)
		{
			UnityParticle particle = _pool.GetParticleByName(abilityName);
			// When the pool has no particle for the name, only the damage animation plays.
			if (particle != null)
			{
				particle.Launch(2f);
				particle.SetOwnerOrTarget(_dummy.UnityTransform);
			}

			ShowDamage();
		}

		/// <summary>
		/// Clears a pending HandleDamage trigger so it does not fire after the reset; does nothing
		/// while the animator is not valid.
		/// </summary>
		public override void Reset()
		{
			if (!_dummy.Animator.IsValid)
			{
				return;
			}

			_dummy.Animator.ResetTrigger("HandleDamage");
		}
	}
}
