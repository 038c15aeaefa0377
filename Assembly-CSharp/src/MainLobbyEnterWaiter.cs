/*
 * Tutorial event waiter that reacts to MainLobbyEnterMessage on the global bus. It raises its
 * event, then logs a first-time-user tutorial step through the AnalyticsManager from the IoC
 * container.
 */
using Analytics;
using IoC;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class MainLobbyEnterWaiter : BaseEventWaiters, IHandleMessage<MainLobbyEnterMessage>
{
	public void Handle(object sender, MainLobbyEnterMessage message)
	{
		Debug.LogFormat("[MainLobbyEnterWaiter] Handle - OK");

		RaiseEvent();

		AnalyticsManager analytics = Ioc.Resolve<AnalyticsManager>();
		// The step is fixed, so the same step is logged on every lobby entry while subscribed.
		analytics.TutorialEvent.FirstTimeUser(TAStep.END_BATTLE_2);
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[MainLobbyEnterWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<MainLobbyEnterMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[MainLobbyEnterWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<MainLobbyEnterMessage>(this);
	}
}
