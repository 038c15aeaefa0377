// Stand-in for Stan's Assets (iOS and Android Native), global part: Game Center answers not signed in,
// Google Play billing connects and lists the products the game added (no prices: it is no store) but every purchase
// is answered unpaid, local notifications are kept as scheduled.
using System;
using System.Collections.Generic;
using SA.Common.Models;

public class GK_AchievementTemplate
{
    public string Id { get; set; }
    public float Progress { get; set; }
}

public class GK_AchievementProgressResult : Result
{
    public GK_AchievementProgressResult(GK_AchievementTemplate info, Error error) : base(error)
    {
        this.info = info;
    }

    public GK_AchievementTemplate info { get; private set; }
}

public class GK_UserInfoLoadResult : Result
{
}

public class GK_PlayerSignatureResult : Result
{
    public GK_PlayerSignatureResult(Error error) : base(error)
    {
    }

    public string PublicKeyUrl { get; private set; }
    public byte[] Signature { get; private set; }
    public byte[] Salt { get; private set; }
    public long Timestamp { get; private set; }
}

/// <summary>
/// The player is never signed in to Game Center here: every request answers so, and there is nothing to show.
/// </summary>
public static class GameCenterManager
{
    private const int NotAuthenticated = 6;
    private static readonly List<string> _achievements = new List<string>();

    public static event Action<Result> OnAuthFinished;
    public static event Action<GK_UserInfoLoadResult> OnUserInfoLoaded;
    public static event Action<Result> OnScoreSubmitted;
    public static event Action<GK_AchievementProgressResult> OnAchievementsProgress;
    public static event Action<GK_PlayerSignatureResult> OnPlayerSignatureRetrieveResult;

    private static Error NotSignedIn
    {
        get { return new Error(NotAuthenticated, "The player is not signed in to Game Center"); }
    }

    public static void RegisterAchievement(string achievementId)
    {
        if (!_achievements.Contains(achievementId))
        {
            _achievements.Add(achievementId);
        }
    }

    public static void SubmitAchievement(float percent, string achievementId, bool isCompleteNotification)
    {
        if (OnAchievementsProgress != null)
        {
            OnAchievementsProgress(new GK_AchievementProgressResult(new GK_AchievementTemplate { Id = achievementId, Progress = percent }, NotSignedIn));
        }
    }

    /// <summary>
    /// Nothing was ever submitted, so every achievement is at 0.
    /// </summary>
    public static float GetAchievementProgress(string achievementId)
    {
        return 0f;
    }

    public static void ReportScore(long score, string leaderboardId)
    {
        if (OnScoreSubmitted != null)
        {
            OnScoreSubmitted(new Result(NotSignedIn));
        }
    }

    public static void RetrievePlayerSignature()
    {
        if (OnPlayerSignatureRetrieveResult != null)
        {
            OnPlayerSignatureRetrieveResult(new GK_PlayerSignatureResult(NotSignedIn));
        }
    }

    public static void ResetAchievements()
    {
    }

    public static void ShowAchievements()
    {
    }

    public static void ShowLeaderboard(string leaderboardId)
    {
    }

    public static void ShowLeaderboards()
    {
    }
}

/// <summary>
/// There is no mail composer here.
/// </summary>
public class IOSSocialManager
{
    public void SendMail(string subject, string body, string recipients)
    {
    }
}

public enum GooglePurchaseState
{
    Purchased,
    Cancelled,
    Failed
}

public class GoogleProductTemplate
{
    public string SKU { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public float Price { get; set; }
    public string LocalizedPrice { get; set; }
    public string PriceCurrencyCode { get; set; }
    public string ProductType { get; set; }
}

public class GooglePurchaseTemplate
{
    public string SKU { get; set; }
    public string OrderId { get; set; }
    public string OriginalJson { get; set; }
    public GooglePurchaseState State { get; set; }
}

public class BillingResult
{
    public BillingResult(bool isSuccess, string message, GooglePurchaseTemplate purchase)
    {
        IsSuccess = isSuccess;
        Message = message;
        Purchase = purchase;
    }

    public bool IsSuccess { get; private set; }
    public string Message { get; private set; }
    public GooglePurchaseTemplate Purchase { get; private set; }
}

public class AndroidInventory
{
    public readonly List<GoogleProductTemplate> Products = new List<GoogleProductTemplate>();
}

public class AndroidNativeSettings
{
    public static readonly AndroidNativeSettings Instance = new AndroidNativeSettings();

    public string base64EncodedPublicKey;
}

/// <summary>
/// A billing service with no store behind it: setup succeeds, the inventory holds the products the game added
/// (by SKU, titled by it, with no price), and every purchase is answered unpaid.
/// </summary>
public class AndroidInAppPurchaseManager
{
    private const string Unpaid = "The purchase was not paid";

    public static readonly AndroidInAppPurchaseManager Client = new AndroidInAppPurchaseManager();

    private readonly List<string> _productIds = new List<string>();
    private readonly AndroidInventory _inventory = new AndroidInventory();
    private bool _connected;

    public event Action<BillingResult> ActionBillingSetupFinished;
    public event Action<BillingResult> ActionRetrieveProducsFinished;
    public event Action<BillingResult> ActionProductPurchased;
    public event Action<BillingResult> ActionProductConsumed;

    public bool IsConnected
    {
        get { return _connected; }
    }

    public bool IsInventoryLoaded
    {
        get { return _connected; }
    }

    public AndroidInventory Inventory
    {
        get { return _inventory; }
    }

    public void AddProduct(string sku)
    {
        if (!_productIds.Contains(sku))
        {
            _productIds.Add(sku);
        }
    }

    /// <summary>
    /// The setup finishes at once, with the inventory loaded from the products added so far.
    /// </summary>
    public void Connect()
    {
        _connected = true;
        _inventory.Products.Clear();
        _inventory.Products.AddRange(_productIds.ConvertAll(sku => new GoogleProductTemplate { SKU = sku, Title = sku }));
        if (ActionBillingSetupFinished != null)
        {
            ActionBillingSetupFinished(new BillingResult(true, "Billing set up", null));
        }
    }

    public void Purchase(string sku)
    {
        if (ActionProductPurchased != null)
        {
            ActionProductPurchased(new BillingResult(false, Unpaid, new GooglePurchaseTemplate { SKU = sku, State = GooglePurchaseState.Failed }));
        }
    }

    /// <summary>
    /// Nothing was ever bought, so there is nothing to consume and no consumption to report.
    /// </summary>
    public void Consume(string sku)
    {
    }
}

public class LocalNotificationTemplate
{
    public LocalNotificationTemplate(int id, string title, string message, DateTime fireDate)
    {
        this.id = id;
        Title = title;
        Message = message;
        FireDate = fireDate;
    }

    public int id { get; private set; }
    public string Title { get; private set; }
    public string Message { get; private set; }
    public DateTime FireDate { get; private set; }
}

public class AndroidNotificationBuilder
{
    public AndroidNotificationBuilder(int id, string title, string message, int time)
    {
        Id = id;
        Title = title;
        Message = message;
        Time = time;
    }

    public int Id { get; private set; }
    public string Title { get; private set; }
    public string Message { get; private set; }
    /// <summary>Seconds from now.</summary>
    public int Time { get; private set; }
    public string SoundName { get; private set; }

    public void SetSoundName(string soundName)
    {
        SoundName = soundName;
    }
}

/// <summary>
/// Keeps the scheduled notifications; nothing is shown when they fall due.
/// </summary>
public class AndroidNotificationManager
{
    private readonly List<LocalNotificationTemplate> _scheduled = new List<LocalNotificationTemplate>();

    public void ScheduleLocalNotification(AndroidNotificationBuilder builder)
    {
        CancelLocalNotification(builder.Id, true);
        _scheduled.Add(new LocalNotificationTemplate(builder.Id, builder.Title, builder.Message, DateTime.Now.AddSeconds(builder.Time)));
    }

    public void CancelLocalNotification(int id, bool clearFromPrefs)
    {
        _scheduled.RemoveAll(n => n.id == id);
    }

    public void CancelAllLocalNotifications()
    {
        _scheduled.Clear();
    }

    /// <summary>
    /// The notifications not yet due; with includeAll, those already due too.
    /// </summary>
    public List<LocalNotificationTemplate> LoadPendingNotifications(bool includeAll)
    {
        return _scheduled.FindAll(n => includeAll || n.FireDate > DateTime.Now);
    }
}
