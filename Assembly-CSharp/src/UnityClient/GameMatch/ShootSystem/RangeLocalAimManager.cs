/*
 * Aim selection for ranged heroes. Every frame it picks at most one target: the nearest living,
 * targetable one within range, inside the facing cone and not blocked by a layer-22 linecast. It
 * tags that target as being in the damage zone or the wider potential zone. UpdateTargets then
 * pushes the result to the owner, the target and TargetStatus, and clears the tag on the previous
 * target.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Utils;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityClient.GameMatch.ShootSystem
{
public class RangeLocalAimManager : AbstractLocalAimManager
{
	private float _sqrDistanceToNearestTarget;
	private const float SqrDefaultDistanceToNearestTarget = 1000;
	
	/// <summary>
	/// The per-frame update loop only starts for non-melee owners; the melee manager does the
	/// opposite.
	/// </summary>
	protected override void owner_OnRespawned()
	{
		if (Owner.Melee)
			return;
		base.owner_OnRespawned();
	}

	
	public float PotentialZoneRangeSqr
	{
		get
		{
			// Adds 16 to the squared range rather than widening the radius. For example, with
			// DamageZoneRangeSqr 24 this gives 40, so a target at squared distance 30 is a
			// potential-zone target.
			return this.DamageZoneRangeSqr + 4 * 4;
		}
	}

	#region SearchTargetDeclaration


	Vector3 HeadPos = new Vector3(0, 0.5f, 0);
	private KeyValuePair<IAimable, float> _closestTarget = new KeyValuePair<IAimable, float>();
	Vector3 dir;
	private float sqrDistance;
	private AimZone aimZone;

	private Vector3 forward;

	float dot;

	KeyValuePair<float,float> closestResult;
	KeyValuePair<float,float> closestdefault = new KeyValuePair<float, float>(0, SqrDefaultDistanceToNearestTarget);
	
	#endregion
	
	private KeyValuePair<IAimable, AimZone> SearchTargets(List<IAimable> availableTargets)
	{
		var result = new KeyValuePair<IAimable, AimZone>(null, AimZone.None);

		if (availableTargets == null)
		{
			return result;
			
		}

		// Resets the best distance to 1000 each search, so only targets with squared distance
		// below 1000 can be chosen.
		closestResult = closestdefault;
			
			for (var i = 0; i < availableTargets.Count; i++)
			{
				if (availableTargets[i] == null || availableTargets[i].IsDead.Value ||
				    !availableTargets[i].CanBeTargeted.Value)
				{
					continue;
				}
				dir = availableTargets[i].Position - Owner.Position;
				sqrDistance = dir.sqrMagnitude;

				if (sqrDistance > this.PotentialZoneRangeSqr)
				{
					continue;
				}

				aimZone = AimZone.None;
				if (sqrDistance > DamageZoneRangeSqr)
				{
					aimZone = AimZone.PotentialAimZone;
				}
				
				if (sqrDistance <= DamageZoneRangeSqr)
				{
					aimZone = AimZone.DamageZone;
				}

				forward = Owner.Transform.ToUnityTransform().forward;
				dot = Vector3.Dot(forward.normalized, dir.normalized);
		
				// dot is the cosine between facing and target direction, compared against
				// DeviationAngle. The linecast joins both heroes' head points, offset 0.5 up and
				// rotated, and any layer-22 collider between them rejects the target.
				if (dot >= DeviationAngle &&
					!Physics.Linecast(Owner.Position + Owner.Transform.Rotation * HeadPos,
						availableTargets[i].Position + availableTargets[i].Transform.Rotation * HeadPos,
						1 << 22))
				{
					// Only the squared distance decides the winner; dot is stored alongside it but
					// never compared.
					if (sqrDistance < closestResult.Value)
					{
						closestResult = new KeyValuePair<float, float>(dot, sqrDistance);
						result = new KeyValuePair<IAimable, AimZone>(availableTargets[i], aimZone);
					}
				}
				
			}

		return result;

	}

	protected override void UpdateTargets(List<IAimable> availableTargets)
	{
		
		var current = SearchTargets(availableTargets);

		Owner.CurrentTarget = current.Key;

		// The previous frame's choice, used to clear its aim-zone tag if the target changed.
		IAimable lastTarget = CurrentTargets.Count > 0 ? CurrentTargets[0] : null;

		if (Owner.CurrentTarget != null)
		{
			Owner.CurrentTarget.CurrentAttacker = Owner;
			Owner.CurrentTarget.UnderSightAimZone.Value = current.Value;
		}

		if (lastTarget != null)
		{
			// Targets are compared by ActorId, not by reference.
			if (Owner.CurrentTarget == null ||
				lastTarget.ActorId != Owner.CurrentTarget.ActorId)
			{
				lastTarget.UnderSightAimZone.Value = AimZone.None;
			}
		}

		CurrentTargets.Clear();
		
		if (Owner.CurrentTarget != null)
		{
			CurrentTargets.Add(Owner.CurrentTarget);
		}

		TargetStatus.Value = current.Value;
	}




}
}
