/*
 * Formats durations and clock fields as short strings such as "1d 2h " using one shared
 * StringBuilder. Both methods clear the builder first, build the result from scratch and return a
 * new string from it. Every appended part ends with a space, so a non-empty result always has a
 * trailing space.
 */
using System;
using System.Text;

namespace QuaneRel.Utils
{
    public static class TimerUtils
    {
        private static readonly StringBuilder _builder = new StringBuilder();

        /// <summary>
        /// With the defaults, 1 day 2 h 3 m 4 s gives "1d 2h ". Minutes are dropped because Days
        /// &gt; 0 and seconds because Days or Hours are non-zero. A span of 5 m 7 s gives "5m 7s ",
        /// or "5m " when secondsWithMinutes is false.
        /// </summary>
        public static string CovertTimeSpanToString(TimeSpan timeSpan, bool minutesWithDays = false, bool secondsWithDaysHours = false, bool secondsWithMinutes = true)
        {
            _builder.Length = 0;

            if (timeSpan.Days > 0)
            {
                _builder.Append(timeSpan.Days).Append("d ");
            }
            if (timeSpan.Hours > 0)
            {
                _builder.Append(timeSpan.Hours).Append("h ");
            }
            if (minutesWithDays || timeSpan.Days == 0)
            {
                if (timeSpan.Minutes > 0)
                {
                    _builder.Append(timeSpan.Minutes).Append("m ");
                }
            }
            if (secondsWithDaysHours || (timeSpan.Days == 0 && timeSpan.Hours == 0))
            {
                if (secondsWithMinutes || timeSpan.Minutes == 0)
                {
                    if (timeSpan.Seconds > 0)
                    {
                        _builder.Append(timeSpan.Seconds).Append("s ");
                    }
                }
            }

            // A zero or negative span has no positive part, so it becomes "0s ".
            if (_builder.Length == 0)
            {
                _builder.Append("0s ");
            }

            return _builder.ToString();
        }

        /// <summary>
        /// This reads the calendar fields of a DateTime, and Day is never below 1, so showDays
        /// always adds a day part. With every flag false the result is empty, because there is no
        /// "0s " fallback.
        /// </summary>
        public static string CovertDateTimeToString(DateTime dateTime, bool showDays = true, bool showHours = true, bool showMinutes = true, bool showSec = true)
        {
            _builder.Length = 0;

            if (showDays && dateTime.Day > 0)
            {
                _builder.Append(dateTime.Day).Append("d ");
            }
            if (showHours && dateTime.Hour > 0)
            {
                _builder.Append(dateTime.Hour).Append("h ");
            }
            if (showMinutes && dateTime.Minute > 0)
            {
                _builder.Append(dateTime.Minute).Append("min ");
            }

            if (showSec && dateTime.Second > 0)
            {
                _builder.Append(dateTime.Second).Append("s ");
            }

            return _builder.ToString();
        }
    }
}
