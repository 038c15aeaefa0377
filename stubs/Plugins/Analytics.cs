// Stand-in for the Adjust, AppsFlyer and Helpshift SDKs: no tracking or help service here; settings
// are kept, events go nowhere, there is nothing to show.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox
    }

    public enum AdjustLogLevel
    {
        Debug
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
        }

        public string EventToken { get; private set; }
    }

    public class AdjustEventSuccess
    {
        public string Message;
        public string EventToken;
    }

    public class AdjustEventFailure
    {
        public string Message;
        public string EventToken;
    }

    public class AdjustSessionSuccess
    {
        public string Message;
    }

    public class AdjustSessionFailure
    {
        public string Message;
        public bool WillRetry;
    }

    public class AdjustConfig
    {
        /// <summary>
        /// allowSuppressLogLevel is ignored in this stub, so it has no effect on logging.
        /// </summary>
        public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
        {
            AppToken = appToken;
            Environment = environment;
        }

        public string AppToken { get; private set; }
        public AdjustEnvironment Environment { get; private set; }
        public AdjustLogLevel LogLevel { get; private set; }
        public Action<AdjustEventSuccess> EventSuccess { get; private set; }
        public Action<AdjustEventFailure> EventFailure { get; private set; }
        public Action<AdjustSessionSuccess> SessionSuccess { get; private set; }
        public Action<AdjustSessionFailure> SessionFailure { get; private set; }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
            LogLevel = logLevel;
        }

        /// <summary>
        /// sceneName is ignored here and the callback is only stored. In the real SDK, sceneName
        /// names the GameObject that receives the native callbacks, which then reach this delegate.
        /// </summary>
        public void setEventSuccessDelegate(Action<AdjustEventSuccess> callback, string sceneName)
        {
            EventSuccess = callback;
        }

        public void setEventFailureDelegate(Action<AdjustEventFailure> callback, string sceneName)
        {
            EventFailure = callback;
        }

        public void setSessionSuccessDelegate(Action<AdjustSessionSuccess> callback, string sceneName)
        {
            SessionSuccess = callback;
        }

        public void setSessionFailureDelegate(Action<AdjustSessionFailure> callback, string sceneName)
        {
            SessionFailure = callback;
        }
    }

    /// <summary>
    /// With no service to answer, no session or event callback ever comes.
    /// </summary>
    public static class Adjust
    {
        private static AdjustConfig _config;

        public static void start(AdjustConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// The event is dropped here, while the real SDK sends it to Adjust's servers.
        /// </summary>
        public static void trackEvent(AdjustEvent adjustEvent)
        {
        }
    }
}

public static class AppsFlyer
{
    private static string _devKey;
    private static string _appId;
    private static string _gcmProjectNumber;

    public static void setAppsFlyerKey(string key)
    {
        _devKey = key;
    }

    public static void setAppID(string appId)
    {
        _appId = appId;
    }

    public static void setGCMProjectNumber(string projectNumber)
    {
        _gcmProjectNumber = projectNumber;
    }

    /// <summary>
    /// No install was attributed, so no conversion data comes back.
    /// </summary>
    public static void loadConversionData(string callbackObject)
    {
    }

    /// <summary>
    /// Nothing is checked and no result comes back, while the real SDK sends the receipt to
    /// AppsFlyer for validation.
    /// </summary>
    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
    {
    }
}

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static readonly HelpshiftSdk _instance = new HelpshiftSdk();

        public static HelpshiftSdk getInstance()
        {
            return _instance;
        }

        /// <summary>
        /// There is no help centre to show.
        /// </summary>
        public void showFAQSection(string sectionPublishId)
        {
        }
    }
}
