/*
 * Forwards animation events raised on this component to whatever handlers other code has assigned
 * to its five public delegate fields. Each forwarding method does nothing while its delegate is
 * unassigned.
 */
using UnityEngine;

public class AnimationEventsDispatcher : MonoBehaviour
{
	public System.Action AnimationStart;
	public System.Action AnimationFinish;

	public System.Action EnableTrigger;
	public System.Action DisableTrigger;

	public System.Action StartPlayProgressSound;

    public void AnimationStarted()
	{
		if (AnimationStart != null)
			AnimationStart();
	}

	public void AnimationFinished()
	{
		if (AnimationFinish != null)
			AnimationFinish();
	}

	public void TriggerAnimationStarted()
	{
		if (EnableTrigger != null)
			EnableTrigger();
	}

	public void TriggerAnimationDone()
	{
		if (DisableTrigger != null)
			DisableTrigger();
	}

	public void StartSound()
	{
		if (StartPlayProgressSound != null)
			StartPlayProgressSound();
	}
}
