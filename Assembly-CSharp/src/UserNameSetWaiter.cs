/*
 * Tutorial event waiter that raises its event on each UserNameSetMessage from the global bus. It
 * reads nothing from the message and holds no state between calls.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class UserNameSetWaiter : BaseEventWaiters, IHandleMessage<UserNameSetMessage>
{
	public void Handle(object sender, UserNameSetMessage message)
	{
		Debug.LogFormat("[UserNameSetWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[UserNameSetWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<UserNameSetMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[UserNameSetWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<UserNameSetMessage>(this);
	}
}
