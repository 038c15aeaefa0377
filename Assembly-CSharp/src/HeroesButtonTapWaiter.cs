/*
 * Tutorial event waiter that fires on each HeroesButtonTapMessage from the global bus. It raises
 * its event, then records a first-time-user tutorial step through the AnalyticsManager resolved
 * from the IoC container.
 */
using Analytics;
using IoC;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class HeroesButtonTapWaiter : BaseEventWaiters, IHandleMessage<HeroesButtonTapMessage>
{
	public void Handle(object sender, HeroesButtonTapMessage message)
	{
		Debug.LogFormat("[HeroesButtonTapWaiter] Handle - OK");

		// Runs before analytics, so the event is already raised even if resolving AnalyticsManager
		// throws.
		RaiseEvent();

		AnalyticsManager analytics = Ioc.Resolve<AnalyticsManager>();
		analytics.TutorialEvent.FirstTimeUser(TAStep.OPENS_HEROES_SCREEN);
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[HeroesButtonTapWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<HeroesButtonTapMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[HeroesButtonTapWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<HeroesButtonTapMessage>(this);
	}
}
