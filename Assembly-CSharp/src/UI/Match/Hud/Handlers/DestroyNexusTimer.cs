/*
 * Formats a TimerContext countdown as two-digit seconds followed by ' sec' and stores the result
 * in AsString.
 */
namespace UI.Match.Hud.Handlers
{
    using QuaneRel.Context.Common;

    using System;
    using System.Text;

    public class DestroyNexusTimer : TimerContext
    {
        #region Fields
        private TimeSpan _span;
        private readonly StringBuilder _builder = new StringBuilder();
        #endregion

        #region Public methods
        /// <summary>
        /// Only the Seconds component is shown. For example, 7.9 gives '07 sec', and 75 gives '15
        /// sec' because the minute part is dropped.
        /// </summary>
        protected override void ReloadStringValue(float remainSeconds)
        {
            _span = TimeSpan.FromSeconds(remainSeconds);

            _builder.Length = 0;
            if (_span.Seconds < 10)
            {
                _builder.Append("0");
            }
            _builder.Append(_span.Seconds).Append(" sec");

            AsString = _builder.ToString();
        }
        #endregion
    }
}
