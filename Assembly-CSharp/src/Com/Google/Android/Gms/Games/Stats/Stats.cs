/*
 * Stats contract that loads player statistics through a GoogleApiClient and returns a pending
 * result.
 */
namespace Com.Google.Android.Gms.Games.Stats {
    
    public interface Stats
    {
        Com.Google.Android.Gms.Common.Api.PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
    }
}
