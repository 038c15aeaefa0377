/*
 * Shows FuseSDK ads per AdZone and pauses the game around them. TryShowAdByZone refuses when the
 * SDK is disconnected or Enabled is false. It also refuses when a non-reward zone is inside the
 * cool-down since the last stored show, or when another check or show is running. Otherwise it
 * preloads the zone and waits for the availability response, or shows at once. CheckZoneAvailable
 * runs the same preload but only reports the result through AdAvailable. While an ad is up,
 * network updates and audio are paused; the SDK's close, failure and reward callbacks end the
 * show, resume the game and raise the matching event.
 */
using System;
using FuseMisc;
using UnityClient;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuaneRel.FuseboxxAds
{
    public class AdManager : EZData.Context, IDisposable
    {
        /// <summary>
        /// Static switch read only by TryShowAdByZone; CheckZoneAvailable still runs when it is
        /// false.
        /// </summary>
        public static bool Enabled = true;
        #region Private Definitions
        public enum GameState
        {
            StartUp,
            PostResult,
            Rewarding,
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Zone of the check or show in progress; set back to NONE when a check-only pass finishes,
        /// a show check fails or a show ends.
        /// </summary>
        public AdZone CurrentAdZone { get; private set; }
        /// <summary>
        /// Together with Checking this allows one operation at a time: while either is true, new
        /// show and check requests are rejected at once.
        /// </summary>
        public bool Showing { get; private set; }
        public bool Checking { get; private set; }
        #endregion

        #region Events
        public event Action<AdZone, bool> AdAvailable;
        public event Action<AdZone> AdClosed;
        public event Action<AdZone> AdWatched;
        /// <summary>
        /// Raised whenever TryShowAdByZone refuses a request and whenever the availability check
        /// for a show fails.
        /// </summary>
        public event Action<AdZone> AdForbidden;
        public event Action<AdZone> AdFailedToDisplay;
        public event Action<RewardedInfo> OnRewardedAdCompleted;
        public event Action GameSuspended;
        public event Action GameResumed;
        #endregion

        #region Public Methods
        public AdManager(INetworkManager _networkManager)
        {
            this._networkManager = _networkManager;
            CurrentAdZone = AdZone.NONE;
        }

        public void TryShowAdByZone(AdZone adZone, bool skipChecking = false)
        {
            if (!FuseSDK.Connected() || !Enabled)
            {
                Debug.Log("AdMan: TryShowAd cancelled: FuseSDK is not connected");
                if (AdForbidden != null) AdForbidden(adZone);
                return;
            }

            // Reward zones are exempt from the cool-down and never start it. The cool-down applies
            // only once a show time has been stored and can be read.
            DateTime lastTime;
            if (adZone != AdZone.REWARDS_ABILITYBOOST && adZone != AdZone.REWARDS_ENERGY
                && PlayerPrefs.HasKey("last_ad_show_time")
                && DateTime.TryParse(PlayerPrefs.GetString("last_ad_show_time"), out lastTime))
            {
                // Both the stored time and this comparison use server UTC. With a limit of 60, a
                // request 45 seconds after the last show is forbidden, while at 61 seconds it
                // proceeds.
                var totalSecondsSinceLastTime = (_networkManager.Client.ServerUtcNow - lastTime).TotalSeconds;
                Debug.Log("AdMan: Check flood control: " + adZone + ", totalSecondsSinceLastTime = " + totalSecondsSinceLastTime);
                if (totalSecondsSinceLastTime < FuseboxxManager.Instance.GetInterstitialAdFloodcontrol())
                {
                    if (AdForbidden != null) AdForbidden(adZone);
                    return;
                }
            }

            if (Showing || Checking)
            {
                Debug.Log("AdMan: TryShowAd cancelled: there's another checking or showing; tried to show adZone " + adZone
                    + ", Showing = " + Showing
                    + ", Checking = " + Checking);
                if (AdForbidden != null) AdForbidden(adZone);
                return;
            }

            Debug.Log("AdMan:  TryShowAd at: " + adZone + ", checking: " + skipChecking);

            // Detaches handlers left from an earlier show so they are not attached twice; removing
            // a handler that is not attached does nothing.
            Unsubscribe();
            CurrentAdZone = adZone;
            // With skipChecking true, ShowAd runs without asking the SDK whether an ad is loaded,
            // so no failed check can raise AdForbidden.
            if (!skipChecking)
            {

                PreloadAdByZone(adZone);
            }
            else
            {
                ShowAd(adZone);
            }
        }

        /// <summary>
        /// Neither Enabled nor the cool-down applies here, and each path ends in AdAvailable: false
        /// at once when refused, otherwise from FinishCheck once the SDK responds.
        /// </summary>
        public void CheckZoneAvailable(AdZone zone)
        {
            if (!FuseSDK.Connected())
            {
                Debug.Log("AdMan: CheckZoneAvailable cancelled: FuseSDK is not connected");
                if (AdAvailable != null) AdAvailable(zone, false);
                return;
            }

            if (Showing || Checking)
            {
                Debug.Log("AdMan: CheckZoneAvailable cancelled: there's another checking or showing; tried to check adZone " + zone
                    + ", Showing = " + Showing
                    + ", Checking = " + Checking);
                if (AdAvailable != null) AdAvailable(zone, false);
                return;
            }

            Debug.Log("AdMan:  CheckZoneAvailable at: " + zone);

            Unsubscribe();
            CurrentAdZone = zone;
            PreloadAdByZone(zone, true);
        }

        public RewardedInfo GetRewardedInfoForZone(AdZone adZone)
        {
            return FuseSDK.GetRewardedInfoForZone(AdZoneIdRepo.GetZoneId(adZone));
        }

        #endregion

        #region Private fields
        /// <summary>
        /// Supplies the server time for the cool-down and the EnableUpdate switch used while an ad
        /// is up.
        /// </summary>
        private readonly INetworkManager _networkManager;
        // this field says that we need only check zone, but not show ad after success checking
        // it means what we need only update ad sate not shoving ad directly
        private bool _onlyCheck;

        #endregion

        #region Private Methods
        /// <summary>
        /// Checking and the check-only mode are set before the SDK is contacted and are read back
        /// in FinishCheck when the response arrives.
        /// </summary>
        private void PreloadAdByZone(AdZone adZone, bool onlyCheck = false)
        {
            Checking = true;
            _onlyCheck = onlyCheck;
            CurrentAdZone = adZone;
            string zoneId = AdZoneIdRepo.GetZoneId(adZone);
            var isZoneIdReceived = !string.IsNullOrEmpty(zoneId);
            if (isZoneIdReceived)
            {
                Debug.Log("AdMan:  PreloadAdByZone " + adZone);
                // Attached before the preload request so that a response raised during that call
                // is still caught; the handler detaches itself, so each preload consumes one
                // response.
                FuseSDK.AdAvailabilityResponse += OnAvailabilityResponse;
                FuseSDK.PreloadAdForZoneID(zoneId);
            }
            else
            {
                Debug.Log("AdMan: PreloadAdByZone cancelled: can't find zone ID in the repository");
                // A zone without an ID ends the check synchronously as a failure, still inside the
                // caller's TryShowAdByZone or CheckZoneAvailable call.
                FinishCheck(false);
            }
        }

        private void OnAvailabilityResponse(bool available, FuseError error)
        {
            Debug.Log(string.Format("AdMan:  OnAvailabilityResponse (av:{0}, er:{1})", available, error));
            FuseSDK.AdAvailabilityResponse -= OnAvailabilityResponse;
            FinishCheck(available && error == FuseError.NONE);
        }

        /// <summary>
        /// In show mode, success goes straight to ShowAd and failure raises AdForbidden. In
        /// check-only mode, the result is reported through AdAvailable and the manager returns to
        /// idle.
        /// </summary>
        private void FinishCheck(bool success)
        {
            Debug.Log("AdMan:  FinishCheck: " + success + (!success ? string.Empty : " - " + CurrentAdZone));
            Checking = false;
            if (!_onlyCheck)
            {
                if (success)
                {
                    ShowAd(CurrentAdZone);
                }
                else
                {
                    if (AdForbidden != null) AdForbidden(CurrentAdZone);
                    CurrentAdZone = AdZone.NONE;
                }
            }
            else
            {
                if (AdAvailable != null) AdAvailable(CurrentAdZone, success);
                CurrentAdZone = AdZone.NONE;
                _onlyCheck = false;
            }
        }

        /// <summary>
        /// A NONE zone returns before any state changes, leaving Showing false.
        /// </summary>
        private void ShowAd(AdZone adZone)
        {
            if (adZone == AdZone.NONE)
            {
                Debug.Log("AdMan:  ShowAd cancelled: zone == NONE");
                return;
            }
            Debug.Log("AdMan:  ShowAd: " + adZone + " " + Time.time);
            Showing = true;
            CurrentAdZone = adZone;

            // Reward zones neither read nor write the cool-down timestamp, and the timestamp is
            // stored when a show starts, not when the ad closes.
            if (adZone != AdZone.REWARDS_ABILITYBOOST && adZone != AdZone.REWARDS_ENERGY)
            {
                PlayerPrefs.SetString("last_ad_show_time", _networkManager.Client.ServerUtcNow.ToString());
                PlayerPrefs.Save();
            }

            // Handlers are attached and the game is paused before the SDK call, so a callback
            // raised during ShowAdForZoneID finds them in place.
            Subscribe();
            SuspendGame();

            FuseSDK.ShowAdForZoneID(AdZoneIdRepo.GetZoneId(adZone), null);
        }

        /// <summary>
        /// Returns the zone that was showing and resets to idle; callers pass the returned zone to
        /// their events because CurrentAdZone is already NONE.
        /// </summary>
        private AdZone EndShow()
        {
            Debug.Log("AdMan:  EndShow in zone: " + CurrentAdZone);
            var tmpAdZone = CurrentAdZone;
            CurrentAdZone = AdZone.NONE;
            Showing = false;
            return tmpAdZone;
        }

        private void OnAdWillClose()
        {
            // If the reward handler has already ended the show, CurrentAdZone is NONE, and this
            // returns without resuming the game again or raising AdClosed.
            if (CurrentAdZone == AdZone.NONE)
            {
                return;
            }
            Debug.Log("AdMan:  OnAdWillClose");
            var tmpAdZone = EndShow();
            ResumeGame();
            if (AdClosed != null) AdClosed(tmpAdZone);
            // Only this handler detaches here; the others stay attached until the next Unsubscribe
            // from a new request or from Dispose.
            FuseSDK.AdWillClose -= OnAdWillClose;
        }

        private void OnAdDidShow(int networkID, int mediaType)
        {
        }

        private void OnAdFailedToDisplay()
        {
            Debug.Log("AdMan:  OnAdFailedToDisplay, currentAdZone " + CurrentAdZone);
            var tmpAdZone = EndShow();
            ResumeGame();
            if (AdFailedToDisplay != null) AdFailedToDisplay(tmpAdZone);

            FuseSDK.AdFailedToDisplay -= OnAdFailedToDisplay;
        }

        private void FuseSDK_RewardedAdCompletedWithObject(RewardedInfo rewardedInfo)
        {
            Debug.Log("AdMan:  FuseSDK_RewardedAdCompletedWithObject, RewardItem  " + rewardedInfo.RewardItem);
            // The returned zone is not used, because OnRewardedAdCompleted carries the SDK's
            // RewardedInfo instead of a zone.
            EndShow();
            ResumeGame();
            if (OnRewardedAdCompleted != null) OnRewardedAdCompleted(rewardedInfo);
            Showing = false;
            Checking = false;
            FuseSDK.RewardedAdCompletedWithObject -= FuseSDK_RewardedAdCompletedWithObject;
        }

        private void SuspendGame()
        {
            Debug.Log("AdMan:  SuspendGame");

            // EnableUpdate is set back to true in ResumeGame, which the close, failure and reward
            // handlers call.
            _networkManager.EnableUpdate = false;
            AudioManager.Instance.PauseAllSounds(true);

            if (GameSuspended != null) GameSuspended();
        }

        private void ResumeGame()
        {
            _networkManager.EnableUpdate = true;
            Debug.Log("AdMan:  ResumeGame");

            AudioManager.Instance.PauseAllSounds(false);

            if (GameResumed != null) GameResumed();
        }

        private void Subscribe()
        {
            FuseSDK.AdWillClose += OnAdWillClose;
            FuseSDK.AdDidShow += OnAdDidShow;
            FuseSDK.AdFailedToDisplay += OnAdFailedToDisplay;
            FuseSDK.RewardedAdCompletedWithObject += FuseSDK_RewardedAdCompletedWithObject;
        }

        /// <summary>
        /// Also drops the availability handler, so after Dispose a pending preload response no
        /// longer reaches this manager.
        /// </summary>
        private void Unsubscribe()
        {
            FuseSDK.AdWillClose -= OnAdWillClose;
            FuseSDK.AdDidShow -= OnAdDidShow;
            FuseSDK.AdFailedToDisplay -= OnAdFailedToDisplay;
            FuseSDK.RewardedAdCompletedWithObject -= FuseSDK_RewardedAdCompletedWithObject;
            FuseSDK.AdAvailabilityResponse -= OnAvailabilityResponse;
        }

        #endregion


        #region IDisposable Implementation

        public void Dispose()
        {
            // FuseSDK's events are static, so any handler left attached would keep this manager
            // reachable and receiving callbacks.
            Unsubscribe();
        }

        #endregion


        #region EZData Properties

        /// <summary>
        /// Each of the five flags is kept in an EZData.Property exposed through its Property
        /// accessor, with a bool wrapper that reads GetValue and writes through SetValue(value,
        /// false).
        /// </summary>
        private readonly EZData.Property<bool> _privateTestUIProperty = new EZData.Property<bool>();
        public EZData.Property<bool> TestUIProperty { get { return _privateTestUIProperty; } }
        public bool TestUI { get { return TestUIProperty.GetValue(); } set { TestUIProperty.SetValue(value, false); } }

        private readonly EZData.Property<bool> _privateImageAdProperty = new EZData.Property<bool>();
        public EZData.Property<bool> ImageAdProperty { get { return _privateImageAdProperty; } }
        public bool ImageAd { get { return ImageAdProperty.GetValue(); } set { ImageAdProperty.SetValue(value, false); } }

        private readonly EZData.Property<bool> _privateVideoAdProperty = new EZData.Property<bool>();
        public EZData.Property<bool> VideoAdProperty { get { return _privateVideoAdProperty; } }
        public bool VideoAd { get { return VideoAdProperty.GetValue(); } set { VideoAdProperty.SetValue(value, false); } }

        private readonly EZData.Property<bool> _privateRewardAdProperty = new EZData.Property<bool>();
        public EZData.Property<bool> RewardAdProperty { get { return _privateRewardAdProperty; } }
        public bool RewardAd { get { return RewardAdProperty.GetValue(); } set { RewardAdProperty.SetValue(value, false); } }

        private readonly EZData.Property<bool> _privateDefaultAdProperty = new EZData.Property<bool>();
        public EZData.Property<bool> DefaultAdProperty { get { return _privateDefaultAdProperty; } }
        public bool DefaultAd { get { return DefaultAdProperty.GetValue(); } set { DefaultAdProperty.SetValue(value, false); } }

        #endregion
    }
}
