// Stand-in for the Google Play Games plugin: no Google service is reached here, so the player is never
// signed in (sign-in, achievements and their reports answer so); plus the types that the game's copy of
// its client interfaces names.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private readonly PlayGamesClientConfiguration _configuration;

        private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            _configuration = configuration;
        }

        public static PlayGamesPlatform Instance { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance = new PlayGamesPlatform(configuration);
        }

        /// <summary>
        /// Makes this platform the engine's social platform; there is no such engine service here.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            if (Instance == null)
            {
                InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());
            }
            return Instance;
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            callback(false);
        }

        public void SignOut()
        {
        }

        // no one is signed in, so there is no player and no token
        public string GetIdToken()
        {
            return null;
        }

        public string GetUserId()
        {
            return null;
        }

        public string GetUserDisplayName()
        {
            return null;
        }

        /// <summary>
        /// Achievements load only for a signed-in player.
        /// </summary>
        public Achievement GetAchievement(string achievementId)
        {
            return null;
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            callback(false);
        }

        public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
        {
            callback(false);
        }

        /// <summary>
        /// The achievements screen is shown only to a signed-in player.
        /// </summary>
        public void ShowAchievementsUI()
        {
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
    }

    public class Achievement
    {
        public bool IsUnlocked { get; set; }
    }

    public class PlayGamesClientConfiguration
    {
        public bool IsRequestingIdToken { get; private set; }

        public class Builder
        {
            private bool _requestIdToken;

            public Builder RequestIdToken()
            {
                _requestIdToken = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { IsRequestingIdToken = _requestIdToken };
            }
        }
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
