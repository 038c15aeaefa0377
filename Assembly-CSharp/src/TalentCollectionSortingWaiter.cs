/*
 * Tutorial event waiter that raises its event whenever a TalentCollectionSortedMessage is posted
 * on the global bus. It listens from the time Subscribe registers it until Unsubscribe removes it,
 * and never reads the message contents.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class TalentCollectionSortingWaiter : BaseEventWaiters, IHandleMessage<TalentCollectionSortedMessage>
{
	public void Handle(object sender, TalentCollectionSortedMessage message)
	{
		Debug.LogFormat("[TalentCollectionSortingWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[TalentCollectionSortingWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<TalentCollectionSortedMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[TalentCollectionSortingWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<TalentCollectionSortedMessage>(this);
	}
}
