/*
 * Obsolete relay for power-up buffs: ActivatePowerUp and DeactivatePowerUp pass an ActorBuff to
 * the matching event's subscribers, and do nothing when none are attached.
 */
using QuaneRel.Client;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using Ninject;
using System;
using UniRx;
using UnityClient.Unsorted;
using UnityEngine;

namespace UnityClient.Heroes
{
	[Obsolete]
	public class PowerUpHandler
	{
		public event Action<ActorBuff> OnPowerUpActivated;

		public event Action<ActorBuff> OnPowerUpDeactivated;

		internal void ActivatePowerUp(ActorBuff settings)
        {
			if (OnPowerUpActivated != null) OnPowerUpActivated(settings);
        }

		internal void DeactivatePowerUp(ActorBuff settings)
		{
			if (OnPowerUpDeactivated != null) OnPowerUpDeactivated(settings);
		}

	}

}
