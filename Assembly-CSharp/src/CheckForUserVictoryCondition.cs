/*
 * Tutorial trigger condition fed by the global message bus. A victory message raises the condition
 * as met only when the tutorial manager reports FTUE completed. Each battle start raises it as not
 * met. Check only logs, so the state changes only through these two messages between Subscribe and
 * Unsubscribe.
 */
using UnityEngine;
using UnityClient.TutorialSystem.Tutorial;
using UnityClient.Messaging;
using Ninject;

public class CheckForUserVictoryCondition : BaseTriggerCondition, IHandleMessage<MatchResultVictoryMessage>, IHandleMessage<BattleStartMessage>
{
	public CheckForUserVictoryCondition() : base()
	{
	}
	
	#region BaseCondition
	
	public void Handle (object sender, MatchResultVictoryMessage message) 
	{
		Debug.Log("[CheckForUserVictoryCondition] MatchResultVictoryMessage Handle - OK");
		// The manager is fetched from the kernel on each victory message. If it is null or FTUE is
		// incomplete, the victory is ignored and no event is raised.
		TutorialManager tutorialManager = _kernel.Get<TutorialManager>();
		if(tutorialManager != null && tutorialManager.IsFtueCompleted)
		{
			RaiseCondition(true, true);
		}
	}
	public void Handle (object sender, BattleStartMessage message)
	{
		Debug.Log("[CheckForUserVictoryCondition] BattleStartMessage Handle - OK");
		// Every battle start raises the condition as not met with the event flag on.
		RaiseCondition(false, true);
	}

	public override void Subscribe () 
	{
		Debug.Log("[CheckForUserVictoryCondition] Subscribe - OK");
		MessageBus.Global.Subscribe<MatchResultVictoryMessage>(this);
		MessageBus.Global.Subscribe<BattleStartMessage>(this);
	}
	public override void Unsubscribe () 
	{
		Debug.Log("[CheckForUserVictoryCondition] Unsubscribe - OK");
		MessageBus.Global.Unsubscribe<MatchResultVictoryMessage>(this);
		MessageBus.Global.Unsubscribe<BattleStartMessage>(this);
	}
	public override void Check (bool raiseEvent = true) 
	{
		Debug.Log("[CheckForUserVictoryCondition] Check - none");
	}
	
	#endregion
}
