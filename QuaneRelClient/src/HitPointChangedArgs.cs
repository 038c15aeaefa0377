/*
 * Carries a new hit point value and whether the change came from regeneration.
 */
namespace QuaneRel.Client
{
	public struct HitPointChangedArgs
	{
		public int NewValue { get; set; }

		public bool IsRegen { get; set; }

		public HitPointChangedArgs(int newValue, bool isRegen)
		{
			IsRegen = isRegen;
			NewValue = newValue;
		}
	}
}
