/*
 * Tutorial event waiter that handles each TalentInCollectionTapMessage from the global bus. It
 * calls the inherited SendAnalytics, then raises its event, and ignores the message contents.
 */
using Analytics;
using IoC;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class TalentInCollectionTapWaiter : BaseEventWaiters, IHandleMessage<TalentInCollectionTapMessage>
{
	public void Handle(object sender, TalentInCollectionTapMessage message)
	{
		Debug.LogFormat("[TalentInCollectionTapWaiter] Handle - OK");

		// Analytics goes out before the event is raised, the reverse of the order in
		// HeroesButtonTapWaiter.
		SendAnalytics();
		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[TalentInCollectionTapWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<TalentInCollectionTapMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[TalentInCollectionTapWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<TalentInCollectionTapMessage>(this);
	}
}
