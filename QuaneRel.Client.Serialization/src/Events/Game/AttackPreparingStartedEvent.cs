/*
 * Game event carrying an attack type as a single byte, with AttackType as a typed view over that
 * byte.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class AttackPreparingStartedEvent : LiteEventBase
	{
		[DataMember(Code = 0)]
		public byte AttackTypeCode { get; set; }

		public AttackType AttackType
		{
			get { return (AttackType)AttackTypeCode; }
			set { AttackTypeCode = (byte)value; }
		}
	}
}
