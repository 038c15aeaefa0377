/*
 * Tutorial trigger condition that re-checks the chest state on every ChestUnlockingProcessMessage
 * from the global bus, ignoring the message contents. Check asks the ChestManager from the kernel
 * whether any non-daily chest is unlocking and passes the negated answer to RaiseCondition.
 */
using QuaneRel.Chests;
using Ninject;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class CheckForChestUnlokingCondition : BaseTriggerCondition, IHandleMessage<ChestUnlockingProcessMessage>
{
	public void Handle(object sender, ChestUnlockingProcessMessage message)
	{
		Debug.Log("[CheckForChestUnlokingCondition] Handle - OK");

		Check(true);
	}

	public override void Subscribe()
	{
		Debug.Log("[CheckForChestUnlokingCondition] Subscribe - OK");
		MessageBus.Global.Subscribe<ChestUnlockingProcessMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.Log("[CheckForChestUnlokingCondition] Unsubscribe - OK");
		MessageBus.Global.Unsubscribe<ChestUnlockingProcessMessage>(this);
	}

	public override void Check(bool raiseEvent = true)
	{
		Debug.Log("[CheckForChestUnlokingCondition] Check - OK");

		ChestManager chestManager = _kernel.Get<ChestManager>();
		// Negated, so true only while no non-daily chest is unlocking, whether or not a daily one
		// is.
		bool rawCondition = !chestManager.IsAnyNonDailyChestUnlocking;

		RaiseCondition(rawCondition, raiseEvent);
	}
}
