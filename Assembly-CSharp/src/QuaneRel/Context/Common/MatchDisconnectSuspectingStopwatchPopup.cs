/*
 * Declares an empty class holding only a parameterless constructor.
 */
using UnityClient;

namespace QuaneRel.Context.Common
{
	public class MatchDisconnectSuspectingStopwatchPopup
	{
		public MatchDisconnectSuspectingStopwatchPopup()
		{
		}
	}
}
