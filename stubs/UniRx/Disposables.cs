// Stand-in for UniRx (reactive extensions for the engine): disposable groups, over System.Reactive.
using System;

namespace UniRx
{
    /// <summary>
    /// Disposes what it holds on Clear or Dispose; once disposed, whatever is added is disposed at once.
    /// </summary>
    public class CompositeDisposable : IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables;

        public CompositeDisposable(params IDisposable[] disposables)
        {
            _disposables = new System.Reactive.Disposables.CompositeDisposable(disposables);
        }

        public int Count
        {
            get { return _disposables.Count; }
        }

        public void Add(IDisposable item)
        {
            _disposables.Add(item);
        }

        public void Clear()
        {
            _disposables.Clear();
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }
    }

    /// <summary>
    /// Holds one disposable, set once; once disposed, a disposable set afterwards is disposed at once.
    /// </summary>
    public class SingleAssignmentDisposable : IDisposable
    {
        private readonly System.Reactive.Disposables.SingleAssignmentDisposable _disposable = new System.Reactive.Disposables.SingleAssignmentDisposable();

        public bool IsDisposed
        {
            get { return _disposable.IsDisposed; }
        }

        public IDisposable Disposable
        {
            set { _disposable.Disposable = value; }
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }

    public static class Disposable
    {
        public static IDisposable Empty
        {
            get { return System.Reactive.Disposables.Disposable.Empty; }
        }
    }

    /// <summary>
    /// Tells a coroutine started by FromCoroutine that its subscription was disposed.
    /// </summary>
    public struct CancellationToken
    {
        private readonly System.Reactive.Disposables.BooleanDisposable _source;

        internal CancellationToken(System.Reactive.Disposables.BooleanDisposable source)
        {
            _source = source;
        }

        public bool IsCancellationRequested
        {
            get { return _source != null && _source.IsDisposed; }
        }
    }

    public enum FrameCountType
    {
        Update,
        FixedUpdate
    }
}
