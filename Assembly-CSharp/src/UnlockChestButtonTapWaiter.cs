/*
 * Tutorial event waiter that raises its event each time an UnlockChestButtonTapMessage arrives on
 * the global bus. It sends no analytics and ignores the message contents.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class UnlockChestButtonTapWaiter : BaseEventWaiters, IHandleMessage<UnlockChestButtonTapMessage>
{
	public void Handle(object sender, UnlockChestButtonTapMessage message)
	{
		Debug.LogFormat("[UnlockChestButtonTapWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[UnlockChestButtonTapWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<UnlockChestButtonTapMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[UnlockChestButtonTapWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<UnlockChestButtonTapMessage>(this);
	}
}
