using System;
using Ninject;

namespace UnityClient.TutorialSystem.Tutorial
{
    /// <summary>
    /// One condition of a tutorial trigger, read from the trigger's JSON data. Each condition
    /// subscribes to what it watches, checks its state and reports it through RaiseCondition;
    /// OnConditionTriggered tells the trigger checker that the condition holds.
    /// </summary>
    public abstract class BaseTriggerCondition
    {
        public string Name;
        /// <summary>
        /// Whether the condition is checked right after it is subscribed, as its state may already
        /// hold.
        /// </summary>
        public bool NeedToCheckOnInit;

        protected IKernel _kernel;

        public event Action<BaseTriggerCondition> OnConditionTriggered;

        public bool IsConditionTriggered { get; private set; }

        public void Configure(IKernel kernel)
        {
            _kernel = kernel;
        }

        public abstract void Subscribe();

        public abstract void Unsubscribe();

        public abstract void Check(bool raiseEvent = true);

        /// <summary>
        /// Stores the condition's state; a condition that holds is reported when raiseEvent is set.
        /// </summary>
        protected void RaiseCondition(bool result, bool raiseEvent)
        {
            IsConditionTriggered = result;
            if (result && raiseEvent && OnConditionTriggered != null)
            {
                OnConditionTriggered(this);
            }
        }
    }
}
