/*
 * Aim selection for melee heroes. Each frame it keeps CurrentTargets as the set of every living,
 * targetable target in range and in front of the owner. It adds new matches and removes targets
 * that fail any check. The list is not rebuilt, so entries persist between frames until a check
 * drops them.
 */
using System.Collections.Generic;
using QuaneRel.Utils;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UnityEngine;

namespace UnityClient.MeleeSystem
{
	public class MeleeLocalAimManager : AbstractLocalAimManager
	{
		private readonly Dictionary<int, IAimable> _previousTargets = new Dictionary<int, IAimable>();
		private readonly Dictionary<int, IAimable> _tempTargets = new Dictionary<int, IAimable>();
		
		private readonly List<IAimable> _notUnderSightTargets = new List<IAimable>();


		protected override void owner_OnRespawned()
		{
			if (!Owner.Melee)
				return;
			base.owner_OnRespawned();
		}
		
		/// <summary>
		/// True when the target is within 4 units (squared 16).
		/// </summary>
		private bool CheckDistanceForAssist(IAimable aim)
		{
			return (aim.Position - Owner.Position).sqrMagnitude <= 16f;
		}

		private bool CheckDistanceForTargeting(IAimable aim)
		{
			if (Owner.Transform.IsDestroyed)
				return false;
			
			var diff = aim.Position - Owner.Position;
			if (diff.sqrMagnitude <= DamageZoneRangeSqr)
			{				
				var dir = Owner.Transform.Rotation*Vector3.forward;
				// diff is not normalized, so this dot is the target's distance along the facing
				// direction, not a cosine. For example, a target 2 units straight ahead gives 2.
				return Vector3.Dot(diff, dir) >= DeviationAngle;
			}
			return false;
		}

		protected override void UpdateTargets(List<IAimable> availableTargets)
		{
			if (availableTargets == null)
				return;
			
			// Sorts the base class's shared pool in place, farthest first, so new matches are
			// appended far to near.
			availableTargets.Sort(DistanceComparer);

			for (var i = 0; i < availableTargets.Count; i++)
			{
				if (availableTargets[i] == null || availableTargets[i].IsDead.Value || !availableTargets[i].CanBeTargeted.Value)
				{
					if (availableTargets[i] != null && CurrentTargets.Contains(availableTargets[i]))
						CurrentTargets.Remove(availableTargets[i]);
					continue;
				}

				var distanceChecked = CheckDistanceForTargeting(availableTargets[i]);

				if (distanceChecked)
				{
					SimpleLogger.Logger.Log<MeleeLocalAimManager>("distanceChecked = "+distanceChecked);
					if (!CurrentTargets.Contains(availableTargets[i]))
					{
						CurrentTargets.Add(availableTargets[i]);
					}
				}
				else if (CurrentTargets.Contains(availableTargets[i]))
				{
					CurrentTargets.Remove(availableTargets[i]);
				}
			}
		}

	}
}
