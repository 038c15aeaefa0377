/*
 * Tutorial event waiter that raises its event each time a MainEntryPointOnAuthenticatedMessage
 * arrives on the global bus. It keeps no state and ignores the message contents.
 */
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class MainEntryPointOnAuthentificatedWaiter : BaseEventWaiters, IHandleMessage<MainEntryPointOnAuthenticatedMessage>
{
	public void Handle(object sender, MainEntryPointOnAuthenticatedMessage message)
	{
		Debug.LogFormat("[MainEntryPointOnAuthentificatedWaiter] Handle - OK");

		RaiseEvent();
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[MainEntryPointOnAuthentificatedWaiter] Subscribe - OK");

		// Until this runs, messages of this type never reach Handle on this instance.
		MessageBus.Global.Subscribe<MainEntryPointOnAuthenticatedMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[MainEntryPointOnAuthentificatedWaiter] Unsubscribe - OK");

		MessageBus.Global.Unsubscribe<MainEntryPointOnAuthenticatedMessage>(this);
	}
}
