/*
 * Formats the remaining seconds as minutes and zero-padded seconds; for example, 65.4 seconds
 * becomes 1 minute 5 seconds, giving "1:05".
 */
using System;
using System.Text;
using QuaneRel.Context.Common;

public class MatchTimerContext : TimerContext
{
	private TimeSpan _span;

	private readonly StringBuilder _builder = new StringBuilder();

	protected override void ReloadStringValue(float remainSeconds)
	{
		_span = TimeSpan.FromSeconds(remainSeconds);
		// Clearing the single reused builder avoids allocating a new one on each refresh.
		_builder.Length = 0;
		_builder.Append(_span.Minutes).Append(":");
		if (_span.Seconds >= 10)
		{
			_builder.Append(_span.Seconds);
		}
		else
		{
			_builder.Append("0").Append(_span.Seconds);
		}
		AsString = _builder.ToString();
	}
}
