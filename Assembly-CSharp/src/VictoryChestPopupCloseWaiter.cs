/*
 * Tutorial event waiter that raises its event whenever a VictoryChestCloseMessage arrives on the
 * global bus. It is subscribed between Subscribe and Unsubscribe, and it ignores the message
 * contents.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class VictoryChestPopupCloseWaiter : BaseEventWaiters, IHandleMessage<VictoryChestCloseMessage>
{
	public void Handle(object sender, VictoryChestCloseMessage message)
	{
		Debug.Log("[VictoryChestPopupCloseWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.Log("[VictoryChestPopupCloseWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<VictoryChestCloseMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.Log("[VictoryChestPopupCloseWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<VictoryChestCloseMessage>(this);
	}
}
