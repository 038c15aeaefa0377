/*
 * Control-area matches report -1 as the score for any team asked.
 */
namespace UI.Match.Statistics.Builders
{
	public class ControlAreaTableBuilder : TableBuilder
	{
		public override int GetTotalTeamScore(byte team)
		{
			return -1;
		}
	}
}
