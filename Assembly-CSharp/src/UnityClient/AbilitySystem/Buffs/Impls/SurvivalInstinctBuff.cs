/*
 * A survival-instinct buff. It launches the BoneParticle components found under the first particle
 * on the matching hero bones, and it watches for death so it can fire an explosion particle once.
 * On deactivation it releases the bones and stops watching at once, then releases the main
 * particle after a delay.
 */
using System;
using System.Linq;
using QuaneRel.Abilities;
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class SurvivalInstinctBuff : BasicBuff
	{
		private const double DELAY = 1;
		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		/// <summary>
		/// Starts as an empty disposable, so Deactivate can dispose it even if Activate never ran.
		/// </summary>
		private IDisposable _dieDisposable = Disposable.Empty;
		private readonly ExplosionParticle _explosionParticle;
		private readonly BoneParticle[] _shoulders;

		public SurvivalInstinctBuff(BasicBuffSettings sharedSettings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(sharedSettings, hero, particles, buffActivateAnimatorParameter)
		{
			if (Particles != null)
			{
				// Both are found under the first particle; if Particles is null they stay null,
				// and the null checks below guard that case.
				_explosionParticle = Particles[0].transform.GetComponentInChildren<ExplosionParticle>();
				_shoulders = Particles[0].transform.GetComponentsInChildren<BoneParticle>();
			}
		}

		internal override void Activate()
		{
			// Cancels a pending release from an earlier Deactivate, so reactivating within three
			// seconds does not release the main particle.
			_disposables.Clear();
			Particles[0].InitInitialParent();
			if (_shoulders != null)
			{
				for (int i = 0; i < _shoulders.Length; i++)
				{
					_shoulders[i].Launch();
					// Each shoulder follows the hero bone with the same name under the hero's
					// first child.
					_shoulders[i].SetOwnerOrTarget(Owner.Transform.ToUnityTransform().GetChild(0).FindChild(_shoulders[i].transform.name));
				}
			}
			// The first true value of IsDead launches the explosion and then ends this
			// subscription, so the explosion fires only once.
			_dieDisposable = Owner.IsDead
				.Where(v => v && _explosionParticle != null)
				.Subscribe((_) =>
				{
					_explosionParticle.Launch(3f);
					_explosionParticle.SetOwnerOrTarget(Owner.Transform.ToUnityTransform());
					_dieDisposable.Dispose();
				});
			IsActive = true;
		}

		internal override void Deactivate()
		{
			if (_shoulders != null)
			{
				for (int i = 0; i < _shoulders.Length; i++)
				{
					_shoulders[i].Release();
				}
			}
			_dieDisposable.Dispose();
			// DELAY*3 is 3 seconds. The timer is held in _disposables, so the next Activate can
			// cancel it.
			Observable.Timer(TimeSpan.FromSeconds(DELAY*3)).Subscribe((_) =>
			{
				Particles[0].Release();
			}).AddTo(_disposables);
			base.Deactivate();
			SimpleLogger.Logger.Log();
		}
	}
}
