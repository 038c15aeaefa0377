/*
 * Empty UniRx state-machine trigger subclass that gives this animator behaviour its own type.
 */
using UniRx.Triggers;

public class ChallengeFinishLineInStateMachine : ObservableStateMachineTrigger
{
}
