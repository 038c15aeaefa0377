/*
 * Master event reporting why a chest could not be added. The reason is stored as a short
 * ChestStatus code, and the constructor sets it through the typed ReasonType view.
 */
using QuaneRel.Common;

namespace QuaneRel.Events.Master
{
	public class ChestAddErrorEvent : DataContract
	{
		[DataMember(Code = 0)]
		public short ReasonTypCode { get; set; }

		public ChestStatus ReasonType
		{
			get { return (ChestStatus)ReasonTypCode; }
			set { ReasonTypCode = (short)value; }
		}

		public ChestAddErrorEvent(ChestStatus reasonType)
		{
			ReasonType = reasonType;
		}

		public ChestAddErrorEvent()
		{
		}
	}
}
