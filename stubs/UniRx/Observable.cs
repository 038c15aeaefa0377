// Stand-in for UniRx (reactive extensions for the engine): stream factories on the engine's frame loop, operators over System.Reactive.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;
using RxDisposable = System.Reactive.Disposables.Disposable;
using RxCompositeDisposable = System.Reactive.Disposables.CompositeDisposable;
using BooleanDisposable = System.Reactive.Disposables.BooleanDisposable;

namespace UniRx
{
    /// <summary>
    /// Streams that run on time or frames count the engine's frames (Time.deltaTime for time) on the game's thread,
    /// from the frame after subscription.
    /// </summary>
    public static class Observable
    {
        public static IObservable<long> EveryUpdate()
        {
            return EveryFrames(FrameCountType.Update, 1);
        }

        public static IObservable<long> EveryFixedUpdate()
        {
            return EveryFrames(FrameCountType.FixedUpdate, 1);
        }

        public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return EveryFrames(frameCountType, intervalFrameCount);
        }

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return OnFrames<long>(frameCountType, observer =>
            {
                var frames = 0;
                return () => ++frames < dueTimeFrameCount || Complete(observer, 0L);
            });
        }

        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return OnFrames<long>(FrameCountType.Update, observer =>
            {
                var elapsed = 0.0;
                return () => (elapsed += Time.deltaTime) < dueTime.TotalSeconds || Complete(observer, 0L);
            });
        }

        public static IObservable<long> Interval(TimeSpan period)
        {
            return OnFrames<long>(FrameCountType.Update, observer =>
            {
                var elapsed = 0.0;
                var count = 0L;
                return () =>
                {
                    elapsed += Time.deltaTime;
                    if (elapsed >= period.TotalSeconds)
                    {
                        elapsed -= period.TotalSeconds;
                        observer.OnNext(count++);
                    }
                    return true;
                };
            });
        }

        /// <summary>
        /// Runs the coroutine on the engine; gives one value when it ends (or one a step with publishEveryYield), then completes.
        /// </summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false)
        {
            return FromCoroutine<Unit>((observer, cancellationToken) => RunToEnd(coroutine(), observer, publishEveryYield));
        }

        /// <summary>
        /// Runs the coroutine on the engine, handing it the observer; disposing the subscription cancels it.
        /// </summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine)
        {
            return Rx.Create<T>(observer =>
            {
                var cancel = new BooleanDisposable();
                MainThreadDispatcher.StartRoutine(Cancellable(coroutine(observer, new CancellationToken(cancel)), cancel));
                return cancel;
            });
        }

        public static IObservable<T> FromEvent<T>(Action<Action<T>> addHandler, Action<Action<T>> removeHandler)
        {
            return Rx.Create<T>(observer =>
            {
                Action<T> handler = observer.OnNext;
                addHandler(handler);
                return RxDisposable.Create(() => removeHandler(handler));
            });
        }

        public static IObservable<TEventArgs> FromEvent<TDelegate, TEventArgs>(Func<Action<TEventArgs>, TDelegate> conversion,
            Action<TDelegate> addHandler, Action<TDelegate> removeHandler)
        {
            return Rx.Create<TEventArgs>(observer =>
            {
                var handler = conversion(observer.OnNext);
                addHandler(handler);
                return RxDisposable.Create(() => removeHandler(handler));
            });
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.Where(source, predicate);
        }

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector)
        {
            return Rx.Select(source, selector);
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
        {
            return Rx.Do(source, onNext);
        }

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.TakeWhile(source, predicate);
        }

        /// <summary>
        /// Passes each value, and the completion, on frameCount frames later.
        /// </summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(observer =>
            {
                var pending = new RxCompositeDisposable();
                Action<Action> later = action => pending.Add(TimerFrame(frameCount, frameCountType).Subscribe(_ => action()));
                pending.Add(source.Subscribe(x => later(() => observer.OnNext(x)), observer.OnError, () => later(observer.OnCompleted)));
                return pending;
            });
        }

        /// <summary>
        /// Gives the selected value now and again on each frame it has changed; completes once the source is
        /// destroyed or collected.
        /// </summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector,
            FrameCountType frameCountMonitor = FrameCountType.Update, bool fastDestroyCheck = false) where TSource : class
        {
            // The fastDestroyCheck argument is ignored in this stub, so a destroyed source is only
            // noticed when the next frame's step runs. In UniRx, setting it true on an engine
            // object completes the stream when that object is destroyed.
            var reference = new WeakReference(source);
            return OnFrames<TProperty>(frameCountMonitor, observer =>
            {
                var target = reference.Target as TSource;
                if (!IsAlive(target))
                {
                    observer.OnCompleted();
                    return () => false;
                }
                var current = propertySelector(target);
                observer.OnNext(current);
                return () =>
                {
                    var alive = reference.Target as TSource;
                    if (!IsAlive(alive))
                    {
                        observer.OnCompleted();
                        return false;
                    }
                    var value = propertySelector(alive);
                    if (!EqualityComparer<TProperty>.Default.Equals(current, value))
                    {
                        current = value;
                        observer.OnNext(value);
                    }
                    return true;
                };
            });
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source)
        {
            return System.ObservableExtensions.Subscribe(source);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return System.ObservableExtensions.Subscribe(source, onNext);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return System.ObservableExtensions.Subscribe(source, onNext, onError);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return System.ObservableExtensions.Subscribe(source, onNext, onCompleted);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
        }

        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>
        /// Disposes the subscription when the game object is destroyed (at once if it is gone already).
        /// </summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            Triggers.ObservableTriggerExtensions.TriggerOf<Triggers.ObservableDestroyTrigger>(gameObject).Add(disposable);
            return disposable;
        }

        private static IObservable<long> EveryFrames(FrameCountType frameCountType, int frameCount)
        {
            return OnFrames<long>(frameCountType, observer =>
            {
                var frames = 0;
                var count = 0L;
                return () =>
                {
                    if (++frames >= frameCount)
                    {
                        frames = 0;
                        observer.OnNext(count++);
                    }
                    return true;
                };
            });
        }

        /// <summary>
        /// On subscription start makes the step, which then runs each frame until it returns false or the
        /// subscription is disposed.
        /// </summary>
        private static IObservable<T> OnFrames<T>(FrameCountType frameCountType, Func<IObserver<T>, Func<bool>> start)
        {
            return Rx.Create<T>(observer =>
            {
                var step = start(observer);
                IDisposable registration = null;
                registration = MainThreadDispatcher.Register(frameCountType, () =>
                {
                    if (!step())
                    {
                        registration.Dispose();
                    }
                });
                return registration;
            });
        }

        private static bool Complete<T>(IObserver<T> observer, T value)
        {
            observer.OnNext(value);
            observer.OnCompleted();
            return false;
        }

        private static bool IsAlive(object target)
        {
            var unityObject = target as UnityEngine.Object;
            return target != null && (ReferenceEquals(unityObject, null) || unityObject != null);
        }

        private static IEnumerator RunToEnd(IEnumerator routine, IObserver<Unit> observer, bool publishEveryYield)
        {
            while (true)
            {
                Exception error = null;
                var next = false;
                try
                {
                    next = routine.MoveNext();
                }
                catch (Exception e)
                {
                    error = e;
                }
                if (error != null)
                {
                    observer.OnError(error);
                    yield break;
                }
                if (!next)
                {
                    break;
                }
                yield return routine.Current;
                if (publishEveryYield)
                {
                    observer.OnNext(Unit.Default);
                }
            }
            if (!publishEveryYield)
            {
                observer.OnNext(Unit.Default);
            }
            observer.OnCompleted();
        }

        private static IEnumerator Cancellable(IEnumerator routine, BooleanDisposable cancel)
        {
            while (!cancel.IsDisposed && routine.MoveNext())
            {
                yield return routine.Current;
            }
        }
    }
}
