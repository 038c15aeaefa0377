/*
 * Tutorial trigger condition that compares the completion state of one tutorial type with an
 * expected value. Every TutorialCompleteVithResponseMessage on the global bus triggers Check.
 * Check reads the state from the TutorialManager in the kernel and passes the match to
 * RaiseCondition.
 */
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class CheckForTutorialCompleteCondition : BaseTriggerCondition, IHandleMessage<TutorialCompleteVithResponseMessage>
{
	/// <summary>
	/// Tutorial type whose completion state Check reads.
	/// </summary>
	public TutorialType TutorialTypeName;
	/// <summary>
	/// Expected completion state; false makes the condition hold while the tutorial is still
	/// incomplete.
	/// </summary>
	public bool IsCompleted;

	public void Handle(object sender, TutorialCompleteVithResponseMessage message)
	{
		Debug.Log("[CheckForTutorialCompleteCondition] Handle - OK, TutorialTypeName: "+ TutorialTypeName);

		Check(true);
	}

	public override void Subscribe()
	{
		Debug.Log("[CheckForTutorialCompleteCondition] Subscribe - OK, TutorialTypeName: " + TutorialTypeName);

		MessageBus.Global.Subscribe<TutorialCompleteVithResponseMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.Log("[CheckForTutorialCompleteCondition] Unsubscribe - OK, TutorialTypeName: " + TutorialTypeName);

		MessageBus.Global.Unsubscribe<TutorialCompleteVithResponseMessage>(this);
	}

	public override void Check(bool raiseEvent = true)
	{
		bool rawCondition = false;

		TutorialManager tutorialManager = _kernel.Get<TutorialManager>();
		if( tutorialManager != null )
		{
			// An equality, not a plain flag: IsCompleted false with an incomplete tutorial gives
			// true, and with a complete one gives false.
			rawCondition = (IsCompleted == tutorialManager.IsTutorialTypeComplete(TutorialTypeName));	
		}
		else
		{
			// The condition is still raised afterwards, as false.
			Debug.LogErrorFormat("[CheckForTutorialCompleteCondition] - Can not get TutorialManager");
		}

		Debug.LogFormat("[CheckForTutorialCompleteCondition] Check - OK, TutorialTypeName: {0}, result: {1}, IsCompleted: {2}", TutorialTypeName, rawCondition, IsCompleted);

		RaiseCondition(rawCondition, raiseEvent);
	}
}
