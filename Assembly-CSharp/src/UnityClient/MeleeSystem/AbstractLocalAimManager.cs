/*
 * Shared base for local aim managers. Configure must run first: it binds the owner, derives the
 * range and cone from the hero's class, and hooks respawn and death. Respawn starts a per-frame
 * call of the subclass's UpdateTargets over the pool built by AddPotentialTarget and
 * RemovePotentialTarget. Death stops that loop and clears CurrentTargets.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Utils;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UniRx;
using UnityEngine;

namespace UnityClient.MeleeSystem
{
	public abstract class AbstractLocalAimManager : IAimManager, IDestoyable
	{
		

		protected class AimableDistanceComparer : IComparer<IAimable>
		{
			private readonly Hero _owner;

			public AimableDistanceComparer(Hero owner)
			{
				_owner = owner;
			}

			/// <summary>
			/// Sorts farthest first. For example, x at squared distance 9 and y at 4 returns -1, so
			/// x comes before y.
			/// </summary>
			public int Compare(IAimable x, IAimable y)
			{
				var sqrDistance1 = (x.Position - _owner.Position).sqrMagnitude;
				var sqrDistance2 = (y.Position - _owner.Position).sqrMagnitude;

				if (sqrDistance1 > sqrDistance2)
				{
					return -1;
				}
				else if (sqrDistance1 < sqrDistance2)
				{
					return 1;
				}
				return 0;
			}
		}

		private readonly List<IAimable> _targets = new List<IAimable>();
		
		private readonly ReactiveProperty<AimZone> _targetStatus = new ReactiveProperty<AimZone>();

		public UniRx.ReactiveProperty<AimZone> TargetStatus
		{
		    get { return this._targetStatus; }
		}

		protected AimableDistanceComparer DistanceComparer { get; private set; }
		
		protected abstract void UpdateTargets(List<IAimable> availableTargets);

		private int _updateTargetFrequency;

		private IDisposable _disposable = Disposable.Empty;
		private IDisposable _dieDisposable = Disposable.Empty;

		private Hero _owner;
		protected Hero Owner
		{
			get { return _owner; }
		}

		public void Configure(Hero owner)
		{
			_owner = owner;
			DeviationAngle = MatchUtils.CalcDeviationAngleByClass(_owner.Info.Character.Class);
			var attackDistance = _owner.Info.Character.Class.AttackDistance;
			// Squared range minus one. For example, attack distance 5 gives 24, so a target
			// exactly 5 away (squared 25) is out of range.
			DamageZoneRangeSqr = attackDistance*attackDistance - 1;
			DistanceComparer = new AimableDistanceComparer(_owner);
			_owner.OnRespawned += owner_OnRespawned;

			_dieDisposable = _owner.IsDead.Where(v => v).Subscribe(_ => owner_OnDied());

			_updateTargetFrequency = FuseboxxManager.Instance.GetUpdateTargetFrequency();
			
			CurrentTargets = new List<IAimable>();
		}

		public List<IAimable> CurrentTargets { get; protected set; }

		protected virtual void owner_OnRespawned()
		{
			// Hands the live _targets list to UpdateTargets each frame, so subclasses see, and may
			// reorder, the shared pool.
			_disposable = Observable.EveryUpdate().Subscribe(_ =>
			{
				UpdateTargets(_targets);
			});
		}

		private void owner_OnDied()
		{
			CurrentTargets.Clear();
			_disposable.Dispose();
		}
		
		protected float DamageZoneRangeSqr { get; private set; }

		protected float DeviationAngle { get; private set; }

		public void AddPotentialTarget(IAimable target)
		{
			_targets.Add(target);
		}

		public void RemovePotentialTarget(IAimable target)
		{
			_targets.Remove(target);
		}

		/// <summary>
		/// Unhooks respawn, stops both subscriptions and empties the pool.
		/// </summary>
		public virtual void Destroy()
		{
			_owner.OnRespawned -= owner_OnRespawned;
			_disposable.Dispose();
			_dieDisposable.Dispose();
			_targets.Clear();
		}
	}
}
