using System;
using Analytics;
using IoC;

namespace UnityClient.TutorialSystem.Tutorial
{
    /// <summary>
    /// What a tutorial step waits for, read from the step's JSON data: the waiter subscribes to
    /// its event and raises OnEventRaised when it happens, which ends the step.
    /// </summary>
    public abstract class BaseEventWaiters
    {
        public event Action OnEventRaised;

        public abstract void Subscribe();

        public abstract void Unsubscribe();

        protected void RaiseEvent()
        {
            if (OnEventRaised != null)
            {
                OnEventRaised();
            }
        }

        /// <summary>
        /// Reports the current tutorial step to analytics.
        /// </summary>
        protected void SendAnalytics()
        {
            Ioc.Resolve<AnalyticsManager>().TutorialEvent.Send();
        }
    }
}
