/*
 * Base class for types that build analytics messages from registered templates and hand them to a
 * shared AnalyticsSenders collection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Analytics.Events
{
    public abstract class AnalyticsEventDispatcher
    {
        protected readonly AnalyticsSenders AnalyticsSenders;

        private readonly IEnumerable<AnalyticsMessage> _templates;

        protected AnalyticsEventDispatcher(AnalyticsSenders analyticsSenders, IEnumerable<AnalyticsMessage> templates)
        {
            AnalyticsSenders = analyticsSenders;
            _templates = templates;
        }

        protected AnalyticsMessage MessageTemplate(string name)
        {
            // FirstOrDefault yields a default struct when no template has this name. Comparing
            // with default(AnalyticsMessage) detects that case, and a fresh REGULAR message with
            // the name is returned after a warning.
            var template = _templates.FirstOrDefault(m => m.EventName == name);
            if (!default(AnalyticsMessage).Equals(template))
                return template;
            Debug.LogWarningFormat("Has no registered template for event {0}! Default will be created.", name);
            return new AnalyticsMessage(AnalyticsEventType.REGULAR, name);
        }
    }
}
