/*
 * Formats a timer's remaining seconds as text in AsString for a delivery countdown.
 */
using System.Text;
using System;
using QuaneRel.Client.Serialization;
using QuaneRel.Context.Common;
using QuaneRel.Shared;
using ProtoBuf;

namespace QuaneRel.Specials.Armory
{
	public class DeliveryTimerContext : TimerContext
	{
		private TimeSpan _span;
		private readonly StringBuilder _builder = new StringBuilder();

		public DeliveryTimerContext() {}

		protected override void ReloadStringValue( float remainSeconds )
		{
			// The builder is reused and cleared on each call. Hours and minutes appear when
			// non-zero, and seconds only when under a minute. For example, 3725 gives "1h 2min ",
			// 45 gives "45s ", and 0 gives an empty string.
			this._span = TimeSpan.FromSeconds(remainSeconds);
			_builder.Length = 0;
			if (_span.Hours != 0)
				_builder.Append(_span.Hours).Append("h ");
			if (_span.Minutes != 0)
				_builder.Append(_span.Minutes).Append("min ");
			if (_span.Seconds != 0 && _span.Hours == 0 && _span.Minutes == 0)
				_builder.Append(_span.Seconds).Append("s ");
			AsString = _builder.ToString();
		}
	}
}
