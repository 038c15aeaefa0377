/*
 * Master event carrying an optional server UTC time under code 0.
 */
using System;

namespace QuaneRel.Events.Master
{
	public class ShutdownTimerUpdatedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public DateTime? ServerUtcTime { get; set; }
	}
}
