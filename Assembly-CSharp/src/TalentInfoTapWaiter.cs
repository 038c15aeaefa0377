/*
 * Tutorial event waiter for TalentInfoButtonTapMessage on the global bus. Each message triggers
 * the inherited SendAnalytics and then the waiter's event.
 */
using Analytics;
using IoC;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class TalentInfoTapWaiter : BaseEventWaiters, IHandleMessage<TalentInfoButtonTapMessage>
{
	public void Handle(object sender, TalentInfoButtonTapMessage message)
	{
		Debug.LogFormat("[TalentInfoTapWaiter] Handle - OK");

		// Analytics is sent first, so it has already gone out by the time listeners see the event.
		SendAnalytics();
		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[TalentInfoTapWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<TalentInfoButtonTapMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[TalentInfoTapWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<TalentInfoButtonTapMessage>(this);
	}
}
