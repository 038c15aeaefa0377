using QuaneRel.Socials;
using UI.Match.Statistics;
using UnityClient;

/// <summary>
/// Statistics window of the menu: the results table of a match.
/// </summary>
public class StatisticContext : TableHandler
{
    public StatisticContext(INetworkManager networkManager, GCManager gcManager)
        : base(networkManager, gcManager)
    {
    }
}
