/*
 * Overrides the timer's string reload so the remaining seconds become short text such as "1h 2min
 * 5s " in AsString.
 */
using System;
using System.Text;
using QuaneRel.Context.Common;

public class MenuTimerContext : TimerContext
{
    private TimeSpan _span;
    private readonly StringBuilder _builder = new StringBuilder();

    public MenuTimerContext()
    {
    }

    protected override void ReloadStringValue(float remainSeconds)
    {
        _span = TimeSpan.FromSeconds(remainSeconds);

        _builder.Length = 0;

        // Zero parts are skipped and whole days are dropped, so 3725 seconds gives "1h 2min 5s "
        // with a trailing space, and 0 gives an empty string.
        if (_span.Hours != 0)
            _builder.Append(_span.Hours).Append("h ");
        if (_span.Minutes != 0)
            _builder.Append(_span.Minutes).Append("min ");
        if (_span.Seconds != 0)
            _builder.Append(_span.Seconds).Append("s ");

        AsString = _builder.ToString();
    }
}
