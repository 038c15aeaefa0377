/*
 * Schedules one delayed callback on a one-shot Timer, which disposes itself after the callback
 * runs.
 */
using System;
using System.Threading;

namespace QuaneRel.Shared
{
    public static class ActionUtilities
    {
        /// <summary>
        /// Runs action once in 1..period ms range.
        /// </summary>
        public static void StartActionOnceWithRandomDelay(Action onTimeout, int period = 1000)
        {
            // NextDouble is below 1, so the truncated delay is 0..period-1, and clamping 0 gives
            // 1..999 ms for period 1000.
            var delay = (int)(SharedUtilities.Rng.NextDouble() * period);
            if (delay < 1)
            {
                delay = 1;
            }
            Timer t = null;
            t = new Timer(_ =>
            {
                onTimeout();
                t.Dispose();
            }, new object(), delay, -1);
        }
    }
}
