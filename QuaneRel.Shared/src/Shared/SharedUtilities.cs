/*
 * Random and time helpers. Rng gives each thread its own lazily seeded Random, which the string,
 * range and byte helpers draw from. The time helpers compute waits until a UTC hour and align
 * timestamps to fixed-length cycles.
 */
using System;
using System.Linq;

namespace QuaneRel.Shared
{
    public static class SharedUtilities
    {
        /// <summary>
        /// Each thread gets its own Random, seeded lazily from the shared generator below.
        /// </summary>
        [ThreadStatic]
        private static Random _rnd;
        private static readonly Random _randomSeedGenerator = new Random();

        public static Random Rng
        {
            get
            {
                if (_rnd != null) return _rnd;
                // Random is not thread-safe, so seed draws from the shared generator are
                // serialized.
                lock (_randomSeedGenerator)
                    _rnd = new Random(_randomSeedGenerator.Next());
                return _rnd;
            }
        }

        public static string GetRandomString(int minLength, int maxLength)
        {
            // The length is drawn inclusively between minLength and maxLength, then each character
            // is picked uniformly from the alphabet.
            return new string(Enumerable.Repeat(
                "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnoprstuvwxyz",
                Rng.Next(minLength, maxLength + 1))
                .Select(s => s[Rng.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Milliseconds until the UTC clock next reads hour:00; e.g. at 22:30 with hour 3, the
        /// target is 03:00 tomorrow, giving 16,200,000.
        /// </summary>
        public static int GetMillisecondsToNextHourApproach(int hour, DateTime? serverUtcNow = null)
        {
            var utcNow = serverUtcNow ?? DateTime.UtcNow;
            DateTime nextDate = utcNow.Date.AddHours(hour);
            if (nextDate < utcNow) nextDate = nextDate.AddDays(1);
            int dailyTimerMs = (int)(nextDate - utcNow).TotalMilliseconds;
            if (dailyTimerMs < 0) dailyTimerMs = 0;
            return dailyTimerMs;
        }

        /// <summary>
        /// Snaps to the last whole timer period after latest; e.g. latest 00:00, timerS 100 and now
        /// 00:05:50 give 00:05:00. It returns now if less than a period has passed, or if the next
        /// boundary is closer than timerS/24 (periods over an hour) or 10 s.
        /// </summary>
        public static DateTime GetNextCycleStartTimeInPast(DateTime latest, DateTime now, int timerS)
        {
            var passedSeconds = (long)(now - latest).TotalSeconds;
            if (passedSeconds < timerS) return now;
            var nextDate = latest + TimeSpan.FromSeconds(timerS * (passedSeconds / timerS));
            if ((long)(nextDate + TimeSpan.FromSeconds(timerS) - now).TotalSeconds < (timerS > 60 * 60 ? timerS / 24 : 10))
                return now;
            return nextDate;
        }

        public static int BetweenInc(this Random rnd, int first, int second)
        {
            if (first > second)
            {
                int t = first;
                first = second;
                second = t;
            }
            // Keeps the upper bound exclusive here, since second + 1 would overflow.
            if (second == int.MaxValue) return rnd.Next(first, second);
            return rnd.Next(first, second + 1);
        }

        public static byte[] GetBytes(this Random rnd, int count)
        {
            byte[] bytes = new byte[count];
            rnd.NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Keeps only the text after the last dot, e.g. Ns.IFoo.Bar becomes Bar.
        /// </summary>
        public static string GetSimpleName(this System.Reflection.MemberInfo member)
        {
            string name = member.Name;
            int removeLength = name.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
            if (removeLength != -1) name = name.Substring(removeLength + 1);
            return name;
        }
    }
}
