/*
 * Tutorial event waiter that raises its event whenever a VictoryChestCollectMessage arrives on the
 * global bus. It acts only while subscribed, sends no analytics and ignores the message contents.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class VictoryChestPopupCollectWaiter : BaseEventWaiters, IHandleMessage<VictoryChestCollectMessage>
{
	public void Handle(object sender, VictoryChestCollectMessage message)
	{
		Debug.Log("[VictoryChestPopupCollectWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.Log("[VictoryChestPopupCollectWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<VictoryChestCollectMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.Log("[VictoryChestPopupCollectWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<VictoryChestCollectMessage>(this);
	}
}
