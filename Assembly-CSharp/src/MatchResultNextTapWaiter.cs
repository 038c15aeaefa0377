/*
 * Tutorial event waiter that raises its event on each MatchResultNextTapMessage from the global
 * bus, ignoring the message contents. It receives nothing between Unsubscribe and the next
 * Subscribe.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class MatchResultNextTapWaiter : BaseEventWaiters, IHandleMessage<MatchResultNextTapMessage>
{
	public void Handle(object sender, MatchResultNextTapMessage message)
	{
		Debug.LogFormat("[MatchResultNextTapWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[MatchResultNextTapWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<MatchResultNextTapMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[MatchResultNextTapWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<MatchResultNextTapMessage>(this);
	}
}
