using System;
using JetBrains.Annotations;

namespace Aqla
{
    /// <summary>
    /// Single threaded in-game stopwatch
    /// </summary>
    public sealed class StopwatchInt
    {
        /// <summary>
        /// Gets if timer is started.
        /// </summary>
        /// <value>
        /// If timer is started.
        /// </value>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Allows to write <code>if (stopWatch) {...} </code>
        /// </summary>
        /// <param name="sw">The stopwatch.</param>
        /// <returns>
        /// The result of operator bool
        /// </returns>
        public static implicit operator bool(StopwatchInt sw)
        {
            // A null stopwatch counts as not running.
            return sw != null && sw.IsRunning;
        }

        private int _startedAt;

        /// <summary>
        /// Only meaningful while stopped; while running, elapsed time is recomputed from
        /// Environment.TickCount on every read.
        /// </summary>
        private int _ellapsed;

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        /// <value>
        /// The elapsed time.
        /// </value>
        public int ElapsedMilliseconds
        {
            get
            {
                if (IsRunning)
                {
                    // TickCount wraps from int.MaxValue to int.MinValue, so the gap is computed by
                    // GetTimeDiff rather than by plain subtraction.
                    return GetTimeDiff(Environment.TickCount, this._startedAt);
                }
                return this._ellapsed;
            }
        }

        /// <summary>
        /// Determines whether specified period has elapsed.
        /// </summary>
        /// <param name="ms">The ms.</param>
        /// <returns></returns>
        public bool IsElapsed(int ms)
        {
            return ElapsedMilliseconds >= ms;
        }

        /// <summary>
        /// Starts, or resumes, measuring elapsed time for an interval.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The stopwatch is already running.</exception>
        public void Start()
        {
            if (IsRunning)
            {
                // Start refuses a running stopwatch; Restart is the variant that resets a running
                // one.
                throw new InvalidOperationException();
            }
            this._ellapsed = 0;
            this._startedAt = Environment.TickCount;
            IsRunning = true;
        }

        /// <summary>
        /// Initializes a new <see cref="StopwatchInt" /> instance, sets the elapsed time property to zero, and starts measuring elapsed time.
        /// </summary>
        /// <returns>A <see cref="StopwatchInt" /> instance that has just begun measuring elapsed time.</returns>
        public static StopwatchInt StartNew()
        {
            StopwatchInt sw = new StopwatchInt();
            sw.Start();
            return sw;
        }

        /// <summary>
        /// Initializes a new <see cref="StopwatchInt" /> instance, sets the start time to startedAt, and starts measuring elapsed time.
        /// </summary>
        /// <returns>A <see cref="StopwatchInt" /> instance that has just begun measuring elapsed time.</returns>
        public static StopwatchInt StartNew(int startedAt)
        {
            var sw = new StopwatchInt();
            sw.Start();
            // Overwrites the start time Start just took; startedAt must be a TickCount reading so
            // elapsed stays TickCount minus startedAt.
            sw._startedAt = startedAt;
            return sw;
        }

        /// <summary>
        /// Initializes a new <see cref="StopwatchInt" /> instance, sets the start time as spentTime, sets elapsed time to 0 and starts measuring elapsed time.
        /// </summary>
        /// <returns>A <see cref="StopwatchInt" /> instance that has just begun measuring elapsed time.</returns>
        public static StopwatchInt StartNewWithTimeSpent(int spentTime)
        {
            var sw = new StopwatchInt();
            sw.Start();
            var tc = Environment.TickCount;
            // Moving the start back by spentTime can pass int.MinValue, so it wraps to the top of
            // the range. Example: tc = int.MinValue + 10, spentTime = 30 gives int.MaxValue - 20,
            // and GetTimeDiff(int.MinValue + 10, int.MaxValue - 20) returns 10 + 20 = 30.
            if ((long)tc - spentTime < int.MinValue)
            {
                tc = int.MaxValue - spentTime + (tc - int.MinValue);
            }
            else
            {
                tc = tc - spentTime;
            }
            sw._startedAt = tc;
            return sw;
        }

        /// <summary>
        /// Initializes a new <see cref="StopwatchInt" /> instance as a copy of another, including its running state
        /// </summary>
        /// <returns>A <see cref="StopwatchInt" /> instance with the same state as the copied one.</returns>
        public static StopwatchInt StartNew([NotNull] StopwatchInt copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException("copy");
            }
            return new StopwatchInt()
            {
                _startedAt = copy._startedAt,
                _ellapsed = copy._ellapsed,
                IsRunning = copy.IsRunning
            };
        }

        /// <summary>
        /// Sets _startTime with totalElapsedTime removed. Keeps running.
        /// Useful for rewind.
        /// </summary>
        public void RestartWithTimeSpent(int spentTime)
        {
            // Restart puts the start at now, so the shift below is relative to now and the
            // stopwatch is left running.
            this.Restart();
            var tc = this._startedAt;
            // Same wrap handling as in StartNewWithTimeSpent.
            if ((long)tc - spentTime < int.MinValue)
            {
                tc = int.MaxValue - spentTime + (tc - int.MinValue);
            }
            else
            {
                tc = tc - spentTime;
            }
            this._startedAt = tc;

        }

        /// <summary>
        /// Stops measuring elapsed time for an interval.
        /// </summary>
        public int Stop()
        {
            if (!IsRunning)
            {
                // Already stopped: returns the stored value and changes nothing.
                return ElapsedMilliseconds;
            }
            // Elapsed must be frozen before IsRunning is cleared, because once stopped
            // ElapsedMilliseconds reads only _ellapsed.
            this._ellapsed = GetTimeDiff(Environment.TickCount, this._startedAt);
            IsRunning = false;
            return ElapsedMilliseconds;
        }

        /// <summary>
        /// Computes difference between two tickCounts. Considers int overflow
        /// </summary>
        public static int GetTimeDiff(int tickCount, int storedTickCount)
        {
            // A stored value larger than the current one means the counter wrapped. The gap is
            // then the distance from int.MinValue to tickCount plus the distance from
            // storedTickCount to int.MaxValue, summed in long so the intermediate cannot overflow.
            if (tickCount < storedTickCount)
            {
                return (int)((tickCount - (long)int.MinValue) + (long)(int.MaxValue - storedTickCount));
            }
            return tickCount - storedTickCount;
        }

        /// <summary>
        /// Stops and resets the <see cref="ElapsedMilliseconds" /> property to zero, and then begins measuring elapsed time.
        /// </summary>
        public void Restart()
        {
            // Unlike Start, this never throws and can be called while running.
            this._ellapsed = 0;
            this._startedAt = Environment.TickCount;
            IsRunning = true;
        }

        /// <summary>
        /// Stops and resets the <see cref="ElapsedMilliseconds" /> property to zero.
        /// </summary>
        public void Reset()
        {
            // _startedAt is left as is; it is only read while running, and every path that sets
            // IsRunning to true also sets it.
            IsRunning = false;
            this._ellapsed = 0;
        }

        /// <summary>
        /// Restarts if elapsed
        /// </summary>
        /// <returns>true if restarted</returns>
        public bool RestartIfElapsed(int ms)
        {
            // The new period counts from the moment of the check, so any overshoot is dropped.
            // Example: checked at 130 ms with ms = 100, the next period starts at 130 ms.
            if (ElapsedMilliseconds >= ms)
            {
                Restart();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets result of running Environment.TickCount when the stopwatch was started
        /// </summary>
        /// <value>
        /// The started at.
        /// </value>
        public int StartedAt
        {
            // Raw TickCount value, which can be negative after the counter wraps.
            get { return _startedAt; }
        }
    }
}
