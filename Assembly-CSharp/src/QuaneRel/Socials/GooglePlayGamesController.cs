/*
 * Google Play Games is activated lazily on the first Authenticate, signs the player in, and then
 * its id token is used to link the account to the master server or to restore the player linked to
 * it. Results reach callers only through the OnAuthenticate, OnLinkToServer, OnUnlinkToServer and
 * RestoreStatus events, raised from asynchronous callbacks or, when a precondition fails, at once.
 * A PlayerPrefs flag set by SignOut makes later Authenticate calls fail until EnableAuthentication
 * clears it. Achievement calls do nothing or return false while not authenticated, and look up
 * platform ids in a fixed table.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using QuaneRel.Client;
using QuaneRel.Operations.Master;
using UniRx;
using UnityClient;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Socials
{
    /// <summary>
    /// ISocialManager over Google Play Games: sign-in, linking the Google account to the game
    /// server, restoring the player linked to it, and achievements.
    /// </summary>
    public class GooglePlayGamesController : ISocialManager
    {
        /// <summary>
        /// Set by SignOut, cleared by EnableAuthentication: a player who signed out is not signed in
        /// again on the next start.
        /// </summary>
        private const string AUTH_DISABLED_KEY = "socialAuthDisabled";

        /// <summary>
        /// Every EAchievement value has an entry; the achievement methods index with [], so a value
        /// added to the enum without an entry here throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<EAchievement, string> AchievementIds = new Dictionary<EAchievement, string>
        {
            { EAchievement.FIRST_BATTLE, GPGSIds.achievement_first_battle },
            { EAchievement.SURVIVE_WHOLE_ROUND, GPGSIds.achievement_undefeated },
            { EAchievement.KILL_100_ENEMIES, GPGSIds.achievement_centurion },
            { EAchievement.KILL_KING, GPGSIds.achievement_kingslayer },
            { EAchievement.CAPTURE_THE_FLAG, GPGSIds.achievement_invader },
            { EAchievement.OPEN_1_CHEST, GPGSIds.achievement_first_reward },
            { EAchievement.OPEN_100_CHESTS, GPGSIds.achievement_chest_looter },
            { EAchievement.OPEN_500_CHESTS, GPGSIds.achievement_get_involved },
            { EAchievement.OPEN_1000_CHESTS, GPGSIds.achievement_chest_grand_master },
            { EAchievement.WIN_10_GAMES, GPGSIds.achievement_winner },
            { EAchievement.WIN_100_GAMES, GPGSIds.achievement_big_winner },
            { EAchievement.WIN_500_GAMES, GPGSIds.achievement_great_winner },
            { EAchievement.WIN_1000_GAMES, GPGSIds.achievement_legendary_winner },
            { EAchievement.PLAY_MAP_FALLEN_MOUNTAIN, GPGSIds.achievement_fallen_mountain },
            { EAchievement.PLAY_MAP_ASCENDED_TEMPLE, GPGSIds.achievement_ascended_temple },
            { EAchievement.PLAY_MAP_FORLORN_PEAK, GPGSIds.achievement_forlorn_peak },
            { EAchievement.PLAY_MAP_SUMMONERS_DESERT, GPGSIds.achievement_summoners_desert },
            { EAchievement.WIN_ARCHER, GPGSIds.achievement_kyudo },
            { EAchievement.WIN_MAGE, GPGSIds.achievement_elmus },
            { EAchievement.WIN_ROGUE, GPGSIds.achievement_silent_hawk },
            { EAchievement.WIN_MONK, GPGSIds.achievement_kai },
            { EAchievement.WIN_PRIEST, GPGSIds.achievement_anagari },
            { EAchievement.WIN_HUNTER, GPGSIds.achievement_tayla },
            { EAchievement.WIN_PALADIN, GPGSIds.achievement_sir_culbert },
            { EAchievement.WIN_WARRIOR, GPGSIds.achievement_ulfberth },
            { EAchievement.ALL_TALENTS_ARCHER, GPGSIds.achievement_complete_kyudo },
            { EAchievement.ALL_TALENTS_MAGE, GPGSIds.achievement_complete_elmus },
            { EAchievement.ALL_TALENTS_ROGUE, GPGSIds.achievement_complete_silent_hawk },
            { EAchievement.ALL_TALENTS_MONK, GPGSIds.achievement_complete_kai },
            { EAchievement.ALL_TALENTS_PRIEST, GPGSIds.achievement_complete_anagari },
            { EAchievement.ALL_TALENTS_HUNTER, GPGSIds.achievement_complete_tayla },
            { EAchievement.ALL_TALENTS_PALADIN, GPGSIds.achievement_complete_sir_culbert },
            { EAchievement.ALL_TALENTS_WARRIOR, GPGSIds.achievement_complete_ulfberth },
            { EAchievement.PERFECT_ARCHER, GPGSIds.achievement_perfect_kyudo },
            { EAchievement.PERFECT_MAGE, GPGSIds.achievement_perfect_elmus },
            { EAchievement.PERFECT_ROGUE, GPGSIds.achievement_perfect_silent_hawk },
            { EAchievement.PERFECT_MONK, GPGSIds.achievement_perfect_kai },
            { EAchievement.PERFECT_PRIEST, GPGSIds.achievement_perfect_anagari },
            { EAchievement.PERFECT_HUNTER, GPGSIds.achievement_perfect_tayla },
            { EAchievement.PERFECT_PALADIN, GPGSIds.achievement_perfect_sir_culbert },
            { EAchievement.PERFECT_WARRIOR, GPGSIds.achievement_perfect_ulfberth }
        };

        private readonly INetworkManager _networkManager;
        /// <summary>
        /// True once Activate has configured the platform; it stops a second configuration and
        /// keeps Authenticated false before activation.
        /// </summary>
        private bool _activated;
        /// <summary>
        /// The restore client of a RestoreUser run in progress; null when none is running.
        /// </summary>
        private AuthKeyRestorationClient _restorer;
        /// <summary>
        /// Starts as an empty disposable so StopRestore can dispose it before any restore has
        /// begun.
        /// </summary>
        private IDisposable _restoreUpdate = Disposable.Empty;

        public event Action<bool> OnAuthenticate;
        public event Action<SetAuthenticationFactorResponse> OnLinkToServer;
        public event Action OnUnlinkToServer;
        public event Action<bool> RestoreStatus;

        public GooglePlayGamesController(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public bool Authenticated
        {
            // _activated is checked first, so the platform instance is not queried before it has
            // been configured.
            get { return _activated && PlayGamesPlatform.Instance.IsAuthenticated(); }
        }

        /// <summary>
        /// The server links and restores by the Google id token, so without one nothing can be
        /// linked.
        /// </summary>
        public bool PermissionsGranted
        {
            get { return Authenticated && !string.IsNullOrEmpty(PlayGamesPlatform.Instance.GetIdToken()); }
        }

        public bool SocialPlatformAvailable
        {
            // Only Android counts as having the platform; every other runtime reports it
            // unavailable.
            get { return Application.platform == RuntimePlatform.Android; }
        }

        public bool IsLinked
        {
            // Linked means the server user record holds a non-empty Android user id; false while
            // there is no client or user yet.
            get { return _networkManager.Client != null && _networkManager.Client.User != null && !string.IsNullOrEmpty(_networkManager.Client.User.DbEntity.AndroidUserId); }
        }

        public string UserId
        {
            get { return Authenticated ? PlayGamesPlatform.Instance.GetUserId() : string.Empty; }
        }

        public string UserName
        {
            get { return Authenticated ? PlayGamesPlatform.Instance.GetUserDisplayName() : string.Empty; }
        }

        public void EnableAuthentication()
        {
            PlayerPrefs.DeleteKey(AUTH_DISABLED_KEY);
            PlayerPrefs.Save();
        }

        public void Authenticate()
        {
            // A stored 1 means the player signed out: failure is reported without activating or
            // calling the platform.
            if (PlayerPrefs.GetInt(AUTH_DISABLED_KEY, 0) == 1)
            {
                Logger.Log<GooglePlayGamesController>("Authenticate: disabled after sign-out");
                RaiseAuthenticate(false);
                return;
            }

            // Activation must come before the platform's Authenticate call, because it installs
            // the configuration that asks for the id token.
            Activate();
            // The success value from the platform is forwarded unchanged through OnAuthenticate.
            PlayGamesPlatform.Instance.Authenticate(success =>
            {
                Logger.Log<GooglePlayGamesController>("Authenticate: " + success);
                RaiseAuthenticate(success);
            }, false);
        }

        public void SignOut()
        {
            // The flag is written even when the platform was never activated, so a later
            // Authenticate is blocked either way.
            PlayerPrefs.SetInt(AUTH_DISABLED_KEY, 1);
            PlayerPrefs.Save();
            // The platform is only called after activation, so an unconfigured instance is never
            // touched.
            if (_activated)
            {
                PlayGamesPlatform.Instance.SignOut();
            }
        }

        public void LinkUserToServer(bool allowUnlinkingExisting)
        {
            // Without authentication and an id token, failure is reported at once as Error and no
            // server call is made.
            if (!PermissionsGranted)
            {
                Logger.Log<GooglePlayGamesController>(Logger.Level.Error, "LinkUserToServer: no Google id token");
                RaiseLinkToServer(SetAuthenticationFactorResponse.Error);
                return;
            }

            _networkManager.Client.MasterService.SetGooglePlayService(PlayGamesPlatform.Instance.GetIdToken(), allowUnlinkingExisting).OnReceived += res =>
            {
                // A reply without a result is reported as Error, so listeners always receive some
                // response value.
                RaiseLinkToServer(res.HasResult ? res.Result : SetAuthenticationFactorResponse.Error);
            };
        }

        public void UnlinkUserToServer()
        {
            // The unlink result is only logged; OnUnlinkToServer fires whether or not the server
            // reset succeeded.
            _networkManager.Client.MasterService.ResetGooglePlayService().OnReceived += res =>
            {
                Logger.Log<GooglePlayGamesController>("UnlinkUserToServer: " + (res.HasResult && res.Result));
                if (OnUnlinkToServer != null)
                {
                    OnUnlinkToServer();
                }
            };
        }

        /// <summary>
        /// Asks the server for the player linked to this Google account and keeps its token for the
        /// next start; the restore client is pumped every frame until it answers.
        /// </summary>
        public void RestoreUser()
        {
            if (!PermissionsGranted)
            {
                RaiseRestoreStatus(false);
                return;
            }

            // Any earlier run is torn down first, so only one restore client is pumped and
            // subscribed at a time.
            StopRestore();
            // The second argument is a description built from the literal googleplay tag, the
            // device name and the device model, joined by commas.
            _restorer = new AuthKeyRestorationClient(NetworkManager.Instance.Host, "googleplay, " + SystemInfo.deviceName + ", " + SystemInfo.deviceModel);
            _restorer.OnFailed += Restorer_OnFailed;
            _restorer.OnSucceded += Restorer_OnSucceded;
            // The null check skips pumping once StopRestore has cleared the client.
            _restoreUpdate = Observable.EveryUpdate().Subscribe(_ =>
            {
                if (_restorer != null)
                {
                    _restorer.ConsumeEvents();
                }
            });
            // The handlers and the per-frame pump are set up before the request is sent, so its
            // answer has somewhere to go.
            _restorer.InitiateOperationByGooglePlayService(PlayGamesPlatform.Instance.GetIdToken());
        }

        private void Restorer_OnSucceded(AuthKeyRestorationClient sender, RestoreAuthKeyResponse response)
        {
            Logger.Log<GooglePlayGamesController>("RestoreUser: found user " + response.Info.Id);
            // Stopped before RestoreStatus is raised, so a listener that starts a new restore does
            // not have it torn down afterwards.
            StopRestore();
            // PlayerPrefs holds strings, so the token bytes are stored as Base64 text under the
            // authToken key.
            PlayerPrefs.SetString("authToken", Convert.ToBase64String(response.Token));
            PlayerPrefs.Save();
            RaiseRestoreStatus(true);
        }

        private void Restorer_OnFailed(AuthKeyRestorationClient sender, AuthKeyRestorationClient.FailureReason reason)
        {
            Logger.Log<GooglePlayGamesController>(Logger.Level.Error, "RestoreUser: failed, " + reason);
            StopRestore();
            RaiseRestoreStatus(false);
        }

        private void StopRestore()
        {
            // The frame subscription is disposed first to stop pumping; the client is then
            // unsubscribed and disposed so no later event from it reaches this controller.
            _restoreUpdate.Dispose();
            if (_restorer != null)
            {
                _restorer.OnFailed -= Restorer_OnFailed;
                _restorer.OnSucceded -= Restorer_OnSucceded;
                _restorer.Dispose();
                _restorer = null;
            }
        }

        public void ShowAchievementsUI()
        {
            if (Authenticated)
            {
                PlayGamesPlatform.Instance.ShowAchievementsUI();
            }
        }

        public bool AchievementLockStatus(EAchievement achievement)
        {
            if (!Authenticated)
            {
                return false;
            }

            // Despite the method's name, the result is true when the achievement is unlocked;
            // being unauthenticated or getting a null state both give false.
            GooglePlayGames.BasicApi.Achievement state = PlayGamesPlatform.Instance.GetAchievement(AchievementIds[achievement]);
            return state != null && state.IsUnlocked;
        }

        public void UnlockAchievement(EAchievement achievement)
        {
            if (!Authenticated)
            {
                return;
            }

            string id = AchievementIds[achievement];
            // Reporting 100 percent unlocks the achievement outright; the outcome is only logged,
            // not passed back to the caller.
            PlayGamesPlatform.Instance.ReportProgress(id, 100.0, success => Logger.Log<GooglePlayGamesController>("Unlock " + id + ": " + success));
        }

        public void UpdateProgress(EAchievement achievement)
        {
            if (!Authenticated)
            {
                return;
            }

            string id = AchievementIds[achievement];
            // Adds one step per call; the outcome is only logged and not passed back to the
            // caller.
            PlayGamesPlatform.Instance.IncrementAchievement(id, 1, success => Logger.Log<GooglePlayGamesController>("Increment " + id + ": " + success));
        }

        /// <summary>
        /// The id token is asked for at activation, since the server links and restores by it.
        /// </summary>
        private void Activate()
        {
            if (_activated)
            {
                return;
            }

            // Runs at most once per controller because of the _activated guard, so this
            // configuration cannot be changed later through this class.
            PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().RequestIdToken().Build());
            PlayGamesPlatform.Activate();
            _activated = true;
        }

        private void RaiseAuthenticate(bool success)
        {
            if (OnAuthenticate != null)
            {
                OnAuthenticate(success);
            }
        }

        /// <summary>
        /// Every link result, including precondition failures, is logged here before listeners are
        /// told.
        /// </summary>
        private void RaiseLinkToServer(SetAuthenticationFactorResponse response)
        {
            Logger.Log<GooglePlayGamesController>("LinkUserToServer: " + response);
            if (OnLinkToServer != null)
            {
                OnLinkToServer(response);
            }
        }

        private void RaiseRestoreStatus(bool success)
        {
            if (RestoreStatus != null)
            {
                RestoreStatus(success);
            }
        }
    }
}
