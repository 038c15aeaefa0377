// Stand-in for UniRx (reactive extensions for the engine): subjects and reactive properties, over System.Reactive.
using System;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>
    /// The value of a stream that carries no data.
    /// </summary>
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public interface ISubject<T> : IObserver<T>, IObservable<T>
    {
    }

    /// <summary>
    /// Passes each value to its current subscribers.
    /// </summary>
    public class Subject<T> : ISubject<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.SubjectBase<T> _subject;

        public Subject() : this(new System.Reactive.Subjects.Subject<T>())
        {
        }

        internal Subject(System.Reactive.Subjects.SubjectBase<T> subject)
        {
            _subject = subject;
        }

        public void OnNext(T value)
        {
            _subject.OnNext(value);
        }

        public void OnError(Exception error)
        {
            _subject.OnError(error);
        }

        public void OnCompleted()
        {
            _subject.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _subject.Subscribe(observer);
        }

        public void Dispose()
        {
            _subject.Dispose();
        }
    }

    /// <summary>
    /// Keeps the last value and gives it, with completion, to subscribers once completed (also to later ones).
    /// </summary>
    public class AsyncSubject<T> : Subject<T>
    {
        public AsyncSubject() : base(new System.Reactive.Subjects.AsyncSubject<T>())
        {
        }
    }

    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    /// <summary>
    /// A value that tells its subscribers the current value on subscription and each change after.
    /// </summary>
    public class ReactiveProperty<T> : IReactiveProperty<T>
    {
        private readonly System.Reactive.Subjects.BehaviorSubject<T> _subject;

        public ReactiveProperty() : this(default(T))
        {
        }

        public ReactiveProperty(T initialValue)
        {
            _subject = new System.Reactive.Subjects.BehaviorSubject<T>(initialValue);
        }

        public T Value
        {
            get { return _subject.Value; }
            set
            {
                if (!EqualityComparer<T>.Default.Equals(_subject.Value, value))
                {
                    _subject.OnNext(value);
                }
            }
        }

        /// <summary>
        /// Sets the value and tells subscribers even when it is unchanged.
        /// </summary>
        public void SetValueAndForceNotify(T value)
        {
            _subject.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _subject.Subscribe(observer);
        }
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
    }

    public class IntReactiveProperty : ReactiveProperty<int>
    {
    }
}
