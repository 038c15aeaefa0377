/*
 * Tutorial event waiter that raises its event on every TalentInfoPopupCloseMessage from the global
 * bus while subscribed. Subscribe and Unsubscribe must be paired, since each registers or removes
 * this instance for that one message type.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class TalentInfoPopupCloseWaiter : BaseEventWaiters, IHandleMessage<TalentInfoPopupCloseMessage>
{
	public void Handle(object sender, TalentInfoPopupCloseMessage message)
	{
		Debug.LogFormat("[TalentInfoPopupCloseWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[TalentInfoPopupCloseWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<TalentInfoPopupCloseMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[TalentInfoPopupCloseWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<TalentInfoPopupCloseMessage>(this);
	}
}
