#if !BOT_SIDE
using ExitGames.Client.Photon;
#endif
using System;
using System.Linq;
using System.Threading;
using Aqla.DtoHelpers;
using JetBrains.Annotations;

namespace QuaneRel
{
    public static class OperationResultSharedExtensions
    {

#if !BOT_SIDE
        public static IOperationResult<bool> ChainAsOkOrError(this IOperationResult<OperationResponse> from)
        {
            return from.Chain(x => (x != null ? (int?)x.ReturnCode : null) == 0);
        }
#endif

        public static IOperationResult<TTo> Chain<TFrom, TTo>(this IOperationResult<TFrom> from, Func<TFrom, TTo> converter)
        {
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }
            // ReSharper disable once SuggestVarOrType_Elsewhere
            var r = new OperationResult<TTo>();
            from.OnReceived += result => r.Result = converter(result.Result);
            return r;
        }

        public static IOperationResult<TFrom> Chain<TFrom>(this IOperationResult<TFrom> from, Action<TFrom> action)
        {
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }
            // ReSharper disable once SuggestVarOrType_Elsewhere
            var r = new OperationResult<TFrom>();
            from.OnReceived += rr =>
            {
                action(rr.Result);
                r.Result = rr.Result;
            };
            return r;
        }

        public static IOperationResult<TTo> Chain<TFrom, TTo>(this IOperationResult<TFrom> from, Func<TFrom, IOperationResult<TTo>> converter)
        {
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }
            // ReSharper disable once SuggestVarOrType_Elsewhere
            var r = new OperationResult<TTo>();
            from.OnReceived += rr =>
            {
                var temp = converter(rr.Result);
                if (temp == null)
                {
                    r.Result = default(TTo);
                }
                else
                {
                    temp.OnReceived += rr2 => r.Result = rr2.Result;
                }
            };
            return r;
        }
    }

    public class OperationResult<T> : IOperationResult<T>
    {
        #region Non public

        private T _result;
        
        private volatile bool _hasResult;

        private Action<IOperationResult<T>> _onReceived;

        private readonly Action<T> _onResultSet;

        #endregion

        #region IOperationResult<T> members
        event Action<IOperationResult<T>> IOperationResult<T>.OnReceived
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                lock (_lock)
                {
                    if (!HasResult)
                    {
                        _onReceived += value;
                        return;
                    }
                }
                value(this);
            }
            remove
            {
                lock (_lock)
                {
                    _onReceived -= value;
                }
            }
        }

        public object UserData { get; set; }

        public bool HasResult { get { return _hasResult; } }

        public T Result
        {
            get
            {
                lock (_lock)
                {
                    if (!HasResult)
                    {
                        throw new InvalidOperationException("Has no result");
                    }
                    return _result;
                }
            }
            set
            {
                Action<IOperationResult<T>> handlers;
                lock (_lock)
                {
                    if (HasResult)
                    {
                        throw new InvalidOperationException("Already set");
                    }
                    _result = value;
                    _hasResult = true;
                    handlers = _onReceived;
                }
                if (_onResultSet != null)
                {
                    _onResultSet(value);
                }
                if (handlers != null)
                {
                    handlers(this);
                }
            }
        }

        #endregion

        public bool ComputedLocally { get; set; }
        
        private readonly object _lock = new object();

        public OperationResult(Action<T> onResultSet)
        {
            Thread.MemoryBarrier();
            _onResultSet = onResultSet;
        }

        public OperationResult(T value)
        {
            Result = value;
            ComputedLocally = true;
        }

        public OperationResult()
        {
        }

        public override string ToString()
        {
            return HasResult ? Convert.ToString((object)Result) : base.ToString() + " - no result";
        }
    }
}
