// Stand-in for the Google Play Games plugin: the types that the game's copy of its client interfaces
// names; no Google service is reached here.
namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
    }

    public class PlayGamesClientConfiguration
    {
    }

    public class PlayerStats
    {
    }
}

namespace GooglePlayGames.Native.PInvoke
{
    public class PlatformConfiguration
    {
    }

    public class TokenClient
    {
    }
}

namespace Com.Google.Android.Gms.Common.Api
{
    public class GoogleApiClient
    {
    }

    public class PendingResult<R>
    {
    }

    public class Status
    {
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats
    {
    }

    public class Stats_LoadPlayerStatsResultObject
    {
    }
}
