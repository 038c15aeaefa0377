/*
 * Game event carrying only the buff InstanceId whose timer restarted.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class BuffTimerRestartedEvent : LiteEventBase
	{
		[DataMember(Code = 0)]
		public ushort InstanceId { get; set; }
	}
}
