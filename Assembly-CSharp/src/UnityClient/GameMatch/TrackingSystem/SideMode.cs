/*
 * Which screen sides trackers may use, and the edge positions a tracker can sit at.
 */
namespace UnityClient.GameMatch.TrackingSystem
{
    public enum SideMode
    {
        LeftRight,
        All
    }

	public enum TrackerSide
	{
		LeftTop,
		RightTop,
		TopLeft,
		TopRight,
		LeftBottom,
		RightBottom,
		BottomLeft,
		BottomRight,
		None
	}
}
