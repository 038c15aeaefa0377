/*
 * UniRx observable animator state trigger subclass that adds no members.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
	
public class HeroFinishAbilityStateMachine : ObservableStateMachineTrigger {
}
