/*
 * Master event describing a daily bonus: the day number, whether a new cycle just started, coin,
 * gold and XP amounts, and a chest flag.
 */
namespace QuaneRel.Events.Master
{
	public class DailyBonusEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int Day { get; set; }

		[DataMember(Code = 1)]
		public bool NewCycleJustStarted { get; set; }

		[DataMember(Code = 2)]
		public int Coins { get; set; }

		[DataMember(Code = 3)]
		public int Gold { get; set; }

		[DataMember(Code = 4)]
		public int XP { get; set; }

		[DataMember(Code = 5)]
		public bool Chest { get; set; }
	}
}
