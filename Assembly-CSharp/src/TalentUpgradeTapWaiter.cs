/*
 * Tutorial event waiter for TalentUpgradeTapMessage on the global bus. Each message triggers the
 * inherited SendAnalytics and then the waiter's event; the message contents are not read.
 */
using Analytics;
using IoC;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class TalentUpgradeTapWaiter : BaseEventWaiters, IHandleMessage<TalentUpgradeTapMessage>
{
	public void Handle(object sender, TalentUpgradeTapMessage message)
	{
		Debug.LogFormat("[TalentUpgradeTapWaiter] Handle - OK");

		// Kept ahead of RaiseEvent, as in the other talent tap waiters.
		SendAnalytics();
		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[TalentUpgradeTapWaiter] Subscribe - OK");

		MessageBus.Global.Subscribe<TalentUpgradeTapMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[TalentUpgradeTapWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<TalentUpgradeTapMessage>(this);
	}
}
