/*
 * Tutorial trigger condition that holds when at least one talent returned by
 * GetEquippedTalentsForClass can be upgraded. Each TalentReminderUpdateDataMessage from the global
 * bus triggers Check. Check scans those talents through the TalentService from the kernel and
 * passes the result to RaiseCondition.
 */
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Talents;
using Ninject;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class CheckForHeroHasReadyToUpgradeCardCondition : BaseTriggerCondition, IHandleMessage<TalentReminderUpdateDataMessage>
{
	public void Handle(object sender, TalentReminderUpdateDataMessage message)
	{
		Debug.Log("[CheckForHeroHasReadyToUpgradeCardCondition] Handle - OK");

		Check(true);
	}

	public override void Subscribe()
	{
		Debug.Log("[CheckForHeroHasReadyToUpgradeCardCondition] Subscribe - OK");

		MessageBus.Global.Subscribe<TalentReminderUpdateDataMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.Log("[CheckForHeroHasReadyToUpgradeCardCondition] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<TalentReminderUpdateDataMessage>(this);
	}

	public override void Check(bool raiseEvent = true)
	{
		TalentService talentService = _kernel.Get<TalentService>();

		// Stays false when the service is null or the dictionary is empty, and RaiseCondition is
		// still called with false.
		bool rawCondition = false;

		if( talentService != null )
		{
			Dictionary<int, UserAbility> equippedAbilitylList = talentService.GetEquippedTalentsForClass();

			foreach(var ability in equippedAbilitylList)
			{
				if(talentService.CanBeUpgraded(ability.Value))
				{
					rawCondition = true;
					// Stops at the first upgradable talent: with three equipped and the second
					// upgradable, the third is never checked.
					break;
				}
			}
		}

		Debug.Log("[CheckForHeroHasReadyToUpgradeCardCondition] Check - OK, result: " + rawCondition);
		RaiseCondition(rawCondition, raiseEvent);
	}
}
