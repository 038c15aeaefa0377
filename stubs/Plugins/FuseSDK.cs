// Stand-in for the Fuse Powered SDK (FuseSDK, FuseMisc.RewardedInfo): the session starts on this
// machine alone; there is no remote configuration and no ad to show.
using System;
using System.Collections.Generic;
using FuseMisc;

namespace FuseMisc
{
    public struct RewardedInfo
    {
        public string RewardItem;
        public int RewardAmount;
    }
}

public static class FuseSDK
{
    private static bool _connected;

    public static event Action SessionStartReceived;
    public static event Action<FuseError> SessionLoginError;
    public static event Action<bool, FuseError> AdAvailabilityResponse;
    public static event Action<int, int> AdDidShow;
    public static event Action AdWillClose;
    public static event Action AdFailedToDisplay;
    public static event Action<RewardedInfo> RewardedAdCompletedWithObject;

    public static bool Connected()
    {
        return _connected;
    }

    public static void StartSession()
    {
        _connected = true;
        if (SessionStartReceived != null)
        {
            SessionStartReceived();
        }
    }

    /// <summary>
    /// No configuration comes from a service; null leaves the game to its bundled one.
    /// </summary>
    public static Dictionary<string, string> GetGameConfiguration()
    {
        return null;
    }

    public static RewardedInfo GetRewardedInfoForZone(string zoneId)
    {
        return new RewardedInfo { RewardItem = string.Empty };
    }

    public static void PreloadAdForZoneID(string zoneId)
    {
        if (AdAvailabilityResponse != null)
        {
            AdAvailabilityResponse(false, FuseError.NONE);
        }
    }

    public static void ShowAdForZoneID(string zoneId, Dictionary<string, string> options)
    {
        if (AdFailedToDisplay != null)
        {
            AdFailedToDisplay();
        }
    }

    /// <summary>
    /// There is no analytics service to tell.
    /// </summary>
    public static void RegisterEvent(string name, string paramName, string paramValue, string variableName, double variableValue)
    {
    }

    /// <summary>
    /// There is no analytics service to tell.
    /// </summary>
    public static void RegisterIOSInAppPurchase(string productId, string transactionId, byte[] transactionReceipt, IAPState transactionState)
    {
    }
}
