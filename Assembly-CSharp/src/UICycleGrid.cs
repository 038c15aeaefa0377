/// <summary>
/// Vertical recycling grid: the extended cycle grid with its defaults (vertical, no columns), under
/// the name the friends and leaderboard grids derive from.
/// </summary>
public class UICycleGrid : UIExtendedCycleGrid
{
}
