/*
 * Guild master event payloads: badge preset ids for admins, a guild battle state byte, member,
 * request and invite lists with guild info, and public guild info. Only the public-data event has
 * behaviour, a Configure step that uses a StaticDataService.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;

namespace QuaneRel.Events.Master
{
	public class GuildAdminInitDataEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int[] AvailableBadgePresetIds { get; set; }
	}

	public class GuildBattleDataEvent : DataContract
	{
		public enum BattleState : byte
		{
			NotExist = 0,
			NotCheckedIn = 1,
			CheckedIn = 2,
			WaitingReady = 3
		}

		[DataMember(Code = 0)]
		public byte StateCode { get; set; }

		public BattleState State
		{
			get { return (BattleState)StateCode; }
			set { StateCode = (byte)value; }
		}
	}

	public class GuildInternalDataEvent : DataContract
	{
		[DataMember(Code = 0)]
		public User.PublishedInfo[] Members { get; set; }

		[DataMember(Code = 1)]
		public Guild.PublishedInfo Info { get; set; }

		[DataMember(Code = 2)]
		public User.PublishedInfo[] Requests { get; set; }

		[DataMember(Code = 3)]
		public User.PublishedInfo[] Invites { get; set; }
	}

	public class GuildPublicDataEvent : DataContract
	{
		[DataMember(Code = 0)]
		public Guild.PublishedInfo Guild { get; set; }

		/// <summary>
		/// Configures a local copy and then assigns it back, so the configured value is stored
		/// whether the getter returns a reference or a copy of a value type.
		/// </summary>
		public void Configure(StaticDataService staticData)
		{
			var val = Guild;
			val.Configure(staticData);
			Guild = val;
		}
	}
}
