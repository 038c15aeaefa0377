/*
 * Tutorial trigger condition that holds when the user has at least one unlocked talent whose
 * IsViewed is false. It re-checks on two global bus messages, CollectChestScreenCloseMessage and
 * NewHeroChooseMessage. Subscribe and Unsubscribe therefore register and remove both. Check reads
 * the unlocked talents from the TalentService in the kernel and passes the result to
 * RaiseCondition.
 */
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Talents;
using Ninject;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class CheckForUserUnlockedTalentCondition : BaseTriggerCondition, IHandleMessage<CollectChestScreenCloseMessage>, IHandleMessage<NewHeroChooseMessage>
{
	public void Handle(object sender, CollectChestScreenCloseMessage message)
	{
		Debug.Log("[CheckForUserUnlockedTalentCondition] CollectChestScreenCloseMessage Handle - OK");

		Check(true);
	}

	public void Handle(object sender, NewHeroChooseMessage message)
	{
		Debug.Log("[CheckForUserUnlockedTalentCondition] NewHeroChooseMessage Handle - OK");

		Check(true);
	}

	public override void Subscribe()
	{
		Debug.Log("[CheckForUserUnlockedTalentCondition] Subscribe - OK");

		MessageBus.Global.Subscribe<CollectChestScreenCloseMessage>(this);
		MessageBus.Global.Subscribe<NewHeroChooseMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.Log("[CheckForUserUnlockedTalentCondition] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<CollectChestScreenCloseMessage>(this);
		MessageBus.Global.Unsubscribe<NewHeroChooseMessage>(this);
	}


	public override void Check(bool raiseEvent = true)
	{
		TalentService talentService = _kernel.Get<TalentService>();

		// Remains false when the service is null or no talents are unlocked; RaiseCondition is
		// called either way.
		bool rawCondition = false;

		if( talentService != null )
		{
			Dictionary<int, UserAbility> unlockedTalentList = talentService.GetUnlockedTalentsForClass();

			foreach(var ability in unlockedTalentList)
			{
				// The first unviewed talent makes the condition true and ends the scan.
				if(ability.Value.IsViewed == false)
                {
					rawCondition = true;
					break;
				}
			}
		}

		Debug.Log("[CheckForUserUnlockedTalentCondition] Check - OK, result: " + rawCondition);
		RaiseCondition(rawCondition, raiseEvent);
	}
}
