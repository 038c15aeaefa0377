/*
 * Base class for services that announce readiness through a plain Subject of themselves.
 * Subscribing triggers Initialize. A derived class calls OnInitialized when it is done, which sets
 * Initialized and notifies the current subscribers.
 */
using System;
using UniRx;
using UnityEngine;

namespace Analytics
{
    public abstract class AnalyticsService : IDisposable, ISubject<AnalyticsService>
    {
        protected readonly ISubject<AnalyticsService> InternalStream;
        public bool Initialized { get; private set; } 

        public abstract void Dispose();

        public abstract void Initialize();

        protected AnalyticsService()
        {
            InternalStream = new Subject<AnalyticsService>();
        }

        protected void OnInitialized()
        {
            Debug.Log("AnalyticsService : " + GetType().Name + " was initialized");
            Initialized = true;
            InternalStream.OnNext(this);
        }

        public void OnCompleted()
        {
            InternalStream.OnCompleted();
        }

        public void OnError(Exception error)
        {
            InternalStream.OnError(error);
        }

        public void OnNext(AnalyticsService value)
        {
            InternalStream.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<AnalyticsService> observer)
        {
            // Initialize runs before the observer is attached, and a Subject does not replay, so
            // an OnInitialized raised synchronously inside Initialize misses this observer. Each
            // subscription runs Initialize again.
            Initialize();
            return InternalStream.Subscribe(observer);
        }
    }
}
