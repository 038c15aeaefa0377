using System;
using QuaneRel.Context.Common;

namespace UI.Match.Hud
{
    /// <summary>
    /// Countdown to the next round: minutes and zero-padded seconds, e.g. 65 s shows "1:05".
    /// </summary>
    public class RoundTimerContext : TimerContext
    {
        protected override void ReloadStringValue(float remainSeconds)
        {
            var span = TimeSpan.FromSeconds(remainSeconds);
            AsString = string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
        }
    }
}
