/*
 * Tutorial event waiter that raises its event each time a UserSetNamePopupShowMessage is posted on
 * the global bus. It is registered for that one message type between Subscribe and Unsubscribe.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class UserNameSetPopupShowWaiter : BaseEventWaiters, IHandleMessage<UserSetNamePopupShowMessage>
{
	public void Handle(object sender, UserSetNamePopupShowMessage message)
	{
		Debug.LogFormat("[UserNameSetPopupShowWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[UserNameSetPopupShowWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<UserSetNamePopupShowMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[UserNameSetPopupShowWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<UserSetNamePopupShowMessage>(this);
	}
}
