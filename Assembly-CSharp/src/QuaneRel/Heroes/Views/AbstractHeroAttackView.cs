/*
 * Drives a hero's basic attack animation. MakeAttack sets the animator parameters and raises
 * OnAttackStarted. Each HeroFinishAttackStateMachine behaviour found on the animator reports its
 * state exit to AttackFinished, which raises OnAttackFinihed and clears the strike index. Reset
 * goes through the same finish path, and Destroy drops the exit subscriptions.
 */
using System;
using UniRx;
using QuaneRel.Heroes.Dummies;
using UnityEngine;
using System.Collections.Generic;
using UniRx.Triggers;

namespace QuaneRel.Heroes.Views
{
    public abstract class AbstractHeroAttackView : BasicHeroView
    {
		public Action OnAttackFinihed;
		public Action OnAttackStarted;
        private List<HeroFinishAttackStateMachine> _finishAttackStateMachines = new List<HeroFinishAttackStateMachine>();

        private int _fastAttackAnimSpeedMultiplier = 1;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public override void Configure(HeroDummy dummy)
        {
            base.Configure(dummy);

            var statemachines = _dummy.Animator.GetBehaviours();

            // Only behaviours of the finish-attack type are kept; the animator's other state
            // machine behaviours are ignored.
            foreach (var item in statemachines)
            {
                var stateMachine = item as HeroFinishAttackStateMachine;
                if (stateMachine != null)
                    _finishAttackStateMachines.Add(stateMachine);
            }

            foreach (HeroFinishAttackStateMachine sm in _finishAttackStateMachines)
                sm.OnStateExitAsObservable().Subscribe(_ => AttackFinished()).AddTo(_disposables);
        }

	    public void SetFastAttackAnimSpeedMultiplier(int fastAttackAnimSpeedMultiplier)
	    {
		    _fastAttackAnimSpeedMultiplier = fastAttackAnimSpeedMultiplier;
	    }

	    public virtual void MakeAttack()
        {
            _dummy.Animator.SetBool("FastAttack", true);
            // The integer overload of Range excludes the upper bound, so the strike variant is 1
            // to 4.
            _dummy.Animator.SetInteger("Strike", UnityEngine.Random.Range(1,5));
	        _dummy.Animator.SetFloat("FastAttackAnimSpeedMultiplier", _fastAttackAnimSpeedMultiplier);

			if (OnAttackStarted != null)
			{
				OnAttackStarted();
			}
        }

        public override void Reset()
        {
            ResetAttack();
        }

        public void Destroy()
        {
            _disposables.Clear();
        }

        protected virtual void AttackFinished()
        {
            // With no transform the log reads "??? hero", because that concatenation sits inside
            // the false branch.
            SimpleLogger.Logger.Log<AbstractHeroAttackView>((_dummy.UnityTransform != null ? _dummy.UnityTransform.name : "???" + " hero" ) + ": " + "AttackFinished", false);
            if (OnAttackFinihed != null) OnAttackFinihed();

            // Listeners are notified in every case, but Strike is reset only when the animator is
            // valid.
            if (_dummy.Animator.IsValid)
            {
                _dummy.Animator.SetInteger("Strike", 0);
            }
        }

        protected void ResetAttack()
        {
            if (_dummy.Animator.IsValid)
            {
                // FastAttack is cleared first, then AttackFinished runs, so listeners get a finish
                // notice even when no attack was playing.
                _dummy.Animator.SetBool("FastAttack", false);
            }
            AttackFinished();
        }
    }
}
