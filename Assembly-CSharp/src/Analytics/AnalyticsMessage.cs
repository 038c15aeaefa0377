/*
 * An analytics event held as a mutable value type: the name and type are fixed at construction,
 * while the parameter and variable fields are filled in afterwards. Being a struct, it is copied
 * on every assignment or return, so edits to a copy leave the original, such as a stored template,
 * unchanged.
 */
namespace Analytics
{
    public struct AnalyticsMessage
    {
        public readonly AnalyticsEventType EventType;
        public readonly string EventName;

        public string ParamName;
        public object ParamValue;
        public object VariableValue;
        public string VariableName;

        /// <summary>
        /// this() zeroes the remaining fields, so they start out null.
        /// </summary>
        public AnalyticsMessage(AnalyticsEventType eventType, string eventName) : this()
        {
            EventType = eventType;
            EventName = eventName;
        }

        public override string ToString()
        {
            // For example, chestOpen with ParamName M_X, ParamValue Gold and VariableValue 3
            // prints AnalyticsMessage chestOpen (M_X = Gold,  = 3), with the unset VariableName
            // showing as empty.
            return string.Format("AnalyticsMessage {0} ({1} = {2}, {3} = {4})", EventName, ParamName, ParamValue,
                VariableName, VariableValue);
        }
    }
}
