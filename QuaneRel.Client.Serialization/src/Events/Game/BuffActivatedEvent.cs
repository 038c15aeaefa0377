/*
 * Game event describing a buff instance: an optional settings container, settings and instance
 * ids, the source ability, whether that ability was boosted, and an upgrade level.
 */
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.BuffSettings;
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class BuffActivatedEvent : LiteEventBase
	{
		[DataMember(Code = 0, IsOptional = true)]
		public Container<BasicBuffSettings> Buff { get; set; }

		[DataMember(Code = 1)]
		public ushort SettingsId { get; set; }

		[DataMember(Code = 2)]
		public ushort InstanceId { get; set; }

		[DataMember(Code = 3)]
		public int SourceAbilityId { get; set; }

		[DataMember(Code = 4)]
		public bool IsSourceAbilityBoosted { get; set; }

		[DataMember(Code = 5)]
		public int UpgradeLevel { get; set; }
	}
}
