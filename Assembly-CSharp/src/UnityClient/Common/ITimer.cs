/*
 * A countdown timer that is started with a time span and can be stopped. It exposes the remaining
 * seconds, an activation flag and a text form whose reloading can be switched on or off. It has
 * events for elapsing and for text updates.
 */
using System;
using Uniject;

namespace UnityClient.Common
{
    public interface ITimer : IInvokeRepeatable
    {
        event Action OnElapsed;
        event Action<string> OnStringUpdated;

        void Run(TimeSpan span);

        float RemainSeconds { get; }

        void Stop();

        bool EnableStringReloading { get; set; }

        string AsString { get; }

        bool Activated { get; }
    }
}
