using System.Collections.Generic;
using QuaneRel.Utils;
using UniRx;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UnityEngine;
using logger = SimpleLogger.Logger;

namespace UnityClient.MeleeSystem
{
	public class RemoteAimManager : IAimManager, IDestoyable
	{
		private Hero _owner;
		
		private readonly ReactiveProperty<AimZone> _targetStatus = new ReactiveProperty<AimZone>();

		public List<IAimable> AvailableTargets { private get; set; }
		public UniRx.ReactiveProperty<AimZone> TargetStatus
		{
		    get { return this._targetStatus; }
		}

		protected Hero Owner
		{
			get { return _owner; }
		}
		
		public void Configure(Hero owner)
		{
			_owner = owner;
		}


		/// <summary>
		/// Returns a fresh empty list on every read, so anything added to it is lost.
		/// </summary>
		public List<IAimable> CurrentTargets { get { return new List<IAimable>(); } }
		public IAimable CurrentTarget
		{
			get;
			set;
		}
		protected List<IAimable> _targets = new List<IAimable>();
		public List<IAimable> Targets
		{
			get { return _targets; }
		}


		public void Destroy()
		{
		}

		public void AddPotentialTarget(IAimable target)
		{
			
		}

		public void RemovePotentialTarget(IAimable target)
		{
			
		}
	}
}
