/*
 * Common base for the level-up steps in a successor chain. SetData stores the old and new level
 * and an optional callback, and SetAnimator supplies the animator and event dispatcher that
 * subclasses use in Start. OnCollect runs the callback and then starts the next successor.
 */
using System;
using JetBrains.Annotations;
using Ninject;
using UniRx;
using UnityClient.Common;
using UnityEngine;

namespace UI.Menu.Score.Successors
{
    public abstract class LevelUpController : ISuccessor
    {
        protected int OldLevel;
        protected int NewLevel;
        private Action _success;
        protected Animator _animator;
        protected AnimationEventsDispatcher _dispatcher;

        /// <summary>
        /// The callback runs first, then the next step; each is skipped when null.
        /// </summary>
        protected virtual void OnCollect()
        {
            if (_success != null)
            {
                _success();
            }

            if (Successor != null)
            {
                Successor.Start();
            }
        }

        public ISuccessor Successor { get; set; }
        public virtual void SetData(int oldLevel, int newLevel, Action success = null)
        {
            _success = success;
            OldLevel = oldLevel;
            NewLevel = newLevel;
        }
        public void SetAnimator(Animator animator, AnimationEventsDispatcher dispatcher)
        {
            _animator = animator;
            _dispatcher = dispatcher;
        }
        protected abstract int Reward { get; }
        public abstract void Start();
        /// <summary>
        /// Does nothing by default; subclasses forward per-frame work here.
        /// </summary>
        public virtual void Update()
        {

        }
    }
}
