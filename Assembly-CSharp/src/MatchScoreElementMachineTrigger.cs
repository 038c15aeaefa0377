/*
 * Animator state-machine trigger, shared by all animators that use it, exposing a settable
 * CurrentState.
 */
using UnityEngine;
using UniRx.Triggers;

[SharedBetweenAnimators]
public class MatchScoreElementMachineTrigger : ObservableStateMachineTrigger {

	public enum State {
		None,
		UserLevelIn,
		RoundPlaceIn,
		KillsIn
	}

	public State CurrentState { get; set; }
}
