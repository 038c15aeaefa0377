/*
 * Tutorial assistant layouts. The values are explicit, so HorizontalSmallFlex is 6 and None is 5.
 */
namespace UnityClient.TutorialSystem.Tutorial
{
	public enum AssistantPrefabType
	{
		HorisontalBig = 0,
		HorizontalBigFixedWidth = 1,
		HorizontalBigFlexWidth = 2,
		HorizontalSmall = 3,
        HorizontalSmallFlex = 6,
		Vertical = 4,
        None = 5
	}
}
