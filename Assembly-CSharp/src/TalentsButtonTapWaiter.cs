/*
 * Tutorial event waiter for TalentsButtonTapMessage on the global bus. Each message sends
 * analytics through the inherited SendAnalytics and then raises the waiter's event.
 */
using Analytics;
using IoC;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class TalentsButtonTapWaiter : BaseEventWaiters, IHandleMessage<TalentsButtonTapMessage>
{
	public void Handle(object sender, TalentsButtonTapMessage message)
	{
		Debug.LogFormat("[TalentsButtonTapWaiter] Handle - OK");

		// Reordering these two calls would raise the event before analytics is sent.
		SendAnalytics();
		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[TalentsButtonTapWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<TalentsButtonTapMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[TalentsButtonTapWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<TalentsButtonTapMessage>(this);
	}
}
