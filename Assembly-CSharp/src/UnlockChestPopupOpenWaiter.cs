/*
 * Tutorial event waiter for UnlockChestPopupOpenMessage on the global bus. Each message sends
 * analytics through the inherited SendAnalytics and then raises the waiter's event.
 */
using Analytics;
using IoC;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class UnlockChestPopupOpenWaiter : BaseEventWaiters, IHandleMessage<UnlockChestPopupOpenMessage>
{
	public void Handle(object sender, UnlockChestPopupOpenMessage message)
	{
		// Log lines here carry the TalentsButtonTapWaiter tag, so search the log under that name.
		Debug.LogFormat("[TalentsButtonTapWaiter] Handle - OK");

		SendAnalytics();
		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[TalentsButtonTapWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<UnlockChestPopupOpenMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[TalentsButtonTapWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<UnlockChestPopupOpenMessage>(this);
	}
}
