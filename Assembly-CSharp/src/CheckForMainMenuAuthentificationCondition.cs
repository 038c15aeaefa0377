/*
 * Tutorial trigger condition that is raised as true, with an event, each time a
 * MainLobbyEnterMessage arrives on the global bus.
 */
using QuaneRel.Client;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class CheckForMainMenuAuthentificationCondition : BaseTriggerCondition, IHandleMessage<MainLobbyEnterMessage>
{
	public void Handle(object sender, MainLobbyEnterMessage message)
	{
		Debug.Log("[CheckForMainMenuAuthentificationCondition] Handle - OK");

		// Set directly rather than through Check, which only logs and never calls RaiseCondition.
		RaiseCondition(true, true);		
	}

	public override void Subscribe()
	{
		Debug.Log("[CheckForMainMenuAuthentificationCondition] Handle - OK");

		MessageBus.Global.Subscribe<MainLobbyEnterMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.Log("[CheckForMainMenuAuthentificationCondition] Handle - OK");

		MessageBus.Global.Unsubscribe<MainLobbyEnterMessage>(this);
	}

	public override void Check(bool raiseEvent = true)
	{
		Debug.Log("[CheckForMainMenuAuthentificationCondition] Handle - OK");
	}
}
