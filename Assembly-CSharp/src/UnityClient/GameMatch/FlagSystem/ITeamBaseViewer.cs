/*
 * Displays a team base, given its team number as a byte and its radius.
 */
namespace UnityClient.GameMatch.FlagSystem
{
    public interface ITeamBaseViewer
    {
        byte Team { set; }
        float Radius { set;  }
    }
}
