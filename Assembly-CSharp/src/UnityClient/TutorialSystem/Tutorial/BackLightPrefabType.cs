/*
 * Tutorial backlight layouts: horizontal, vertical, or none.
 */
namespace UnityClient.TutorialSystem.Tutorial
{
	public enum BacklightPrefabType
	{
		Horizontal,
		Vertical,
        None
    }
}
