/*
 * Game event describing damage dealt to a receiver actor: an attack type byte, an optional ability
 * id, the damage amount, a float ChargeK and an optional crit power.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class DamageAppliedEvent : LiteEventBase
	{
		[DataMember(Code = 0)]
		public int ReceiverActorNr { get; set; }

		[DataMember(Code = 1)]
		public byte AttackTypeId { get; set; }

		[DataMember(Code = 2, IsOptional = true)]
		public int? AbilityId { get; set; }

		/// <summary>
		/// Carries no DataMember tag of its own; it reads and writes the byte stored under code 1.
		/// </summary>
		public AttackType AttackType
		{
			get { return (AttackType)AttackTypeId; }
			set { AttackTypeId = (byte)value;}
		}

		[DataMember(Code = 3)]
		public int Damage { get; set; }

		[DataMember(Code = 4)]
		public float ChargeK { get; set; }

		[DataMember(Code = 5, IsOptional = true)]
		public int? CritPower { get; set; }
	}
}
