using UnityClient.GameMatch.FlagSystem;

namespace UI.Match.Hud.Trackers
{
	/// <summary>
	/// Screen markers for the two flags of a capture-the-flag match.
	/// </summary>
	public interface ICTFFlagTracker
	{
		/// <summary>
		/// A flag left null is not tracked until it is set.
		/// </summary>
		void Configure(int localTeamID, Flag localFlag3D = null, Flag enemyFlag3D = null);
	}
}
