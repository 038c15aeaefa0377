/*
 * Schedules and cancels Android local notifications for comeback reminders, armor delivery
 * completion, pot bonus readiness and VIP expiry, each keyed by an integer id. Most paths go
 * through RegisterNotification, which checks the notifications setting, converts a target time
 * into seconds from now and hands a builder to the shared AndroidNotificationManager singleton.
 * Comeback reminders bypass that helper and schedule directly. Cancels use the same integer ids,
 * so an enum value and its scheduled notification stay paired.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Client;
using SA.Common.Pattern;

public class LocalNotificationManager
{
    /// <summary>
    /// Created on first read of Instance and kept for the life of the process.
    /// </summary>
    private static LocalNotificationManager _instance;

    private const string DEFAULT_TTLE = "Heroes Rage";
    private LocalNotificationManager()
    {
    }

    public static LocalNotificationManager Instance
    {
        get
        {
            if (_instance == null) {
                _instance = new LocalNotificationManager();
            }
            return _instance;
        }
    }

    public void Init()
    {
    }

    public void RegisterComebackNotifications()
    {
        string message = Language.Get("NOTIFY_COMEBACK", "localization");
        // The three delays come from FuseboxxManager and are cast to int, dropping any fractional
        // part.
        int timeFirst = (int) FuseboxxManager.Instance.GetFirstComeBackNotificationTimeMinutes();
        int timeSecond = (int) FuseboxxManager.Instance.GetSecondComeBackNotificationTimeMinutes();
        int timeThird = (int)FuseboxxManager.Instance.GetThirdComeBackNotificationTimeMinutes();
        // Ids 2, 3 and 4 are the integer values of ComeBack1, ComeBack2 and ComeBack3, so
        // CancelNotification with those enum values would also cancel them. The
        // NotificationsEnabled setting is not checked on this path.
        AndroidNotificationBuilder notification1 = new AndroidNotificationBuilder(2, DEFAULT_TTLE, message, timeFirst);
        AndroidNotificationBuilder notification2 = new AndroidNotificationBuilder(3, DEFAULT_TTLE, message, timeSecond);
        AndroidNotificationBuilder notification3 = new AndroidNotificationBuilder(4, DEFAULT_TTLE, message, timeThird);
        Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(notification1);
        Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(notification2);
        Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(notification3);
    }

    public void CancelComebackNotifications()
    {
        Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(2, true);
        Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(3, true);
        Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(4, true);
    }

    public void RegisterDeliveryNotification(TimeSpan timeSpan, string armorTitle)
    {
        // If any pending notification has id 0 (CompleteDelivery), the method returns and the
        // existing delivery notification is kept rather than replaced.
        List<LocalNotificationTemplate> pending = Singleton<AndroidNotificationManager>.Instance.LoadPendingNotifications(false);
        foreach (LocalNotificationTemplate template in pending)
        {
            if (template.id == 0)
                return;
        }

        {
            string message = string.Format(Language.Get("NOTIFY_DELIVERED", "localization"), armorTitle);
            RegisterNotification(LocalNotificationType.CompleteDelivery, DateTime.Now.Add(timeSpan), message, 1);
        }
    }

    public void CancelDeliveryNotification()
    {
        CancelNotification(LocalNotificationType.CompleteDelivery);
    }

    public void RegisterPotBonusReadyForCollect(TimeSpan timeSpan)
    {
        // Cancelling first means a repeated call replaces the earlier pot notification instead of
        // adding a second one with the same id.
        CancelNotification(LocalNotificationType.PotBonusReadyForCollect);
        string message = Language.Get("NOTIFY_POT_READY", "localization");
        RegisterNotification(LocalNotificationType.PotBonusReadyForCollect, DateTime.Now.Add(timeSpan), message);
    }

    public void CancelPotBonusReadyForCollectNotification()
    {
        CancelNotification(LocalNotificationType.PotBonusReadyForCollect);
    }

    private void RegisterNotification(LocalNotificationType type, DateTime timeFromNow, string message, int badgeNumber = 0, string soundName = "")
    {
        // Nothing is scheduled unless the stored setting equals exactly 1.
        if (((UnityClient.SettingsDataSerializer)UnityClient.SettingsDataSerializer.Instance).SettingsData.NotificationsEnabled != 1)
            return;

        SimpleLogger.Logger.Log("RegisterNotification " + type + ", timeFromNow = " + timeFromNow);

        // The enum value becomes the notification id. With a target 30 minutes ahead, SecondsFrom
        // gives about 1800, or 1799 once a little time has passed and the result is truncated.
        AndroidNotificationBuilder notification = new AndroidNotificationBuilder((int)type, DEFAULT_TTLE, message, SecondsFrom(timeFromNow));

        // The sound is set only for a non-empty name, so the default of "" leaves the builder's
        // own sound choice alone.
        bool hasSoundName = !String.IsNullOrEmpty(soundName);

        if (hasSoundName)
        {
            notification.SetSoundName(soundName);
        }

        Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(notification);
    }
    public void RegisterVipExpire(TimeSpan timeSpan)
    {
        // As with the pot bonus, cancelling first keeps at most one VIP expiry notification
        // scheduled.
        CancelNotification(LocalNotificationType.VipExpire);
        string message = Language.Get("NOTIFY_VIP_CAN_EXPIRE", "localization");
        RegisterNotification(LocalNotificationType.VipExpire, DateTime.Now.Add(timeSpan), message);
    }
    public void CancelNotification(LocalNotificationType type)
    {
        SimpleLogger.Logger.Log("CancelNotification " + type);
        Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification((int)type, true);
    }

    public void CancelAllNotifications()
    {
        Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
    }

    /// <summary>
    /// Whole seconds between now and the given time, truncated. For example,
    /// a time one day ahead gives 86400.
    /// </summary>
    private int SecondsFrom(DateTime time)
    {
        return (int)(time.Subtract(DateTime.Now)).TotalSeconds;
    }

    /// <summary>
    /// Values run from 0 to 5 in declaration order, and those integers are the notification ids, so
    /// reordering members would change which scheduled notifications get cancelled.
    /// </summary>
    public enum LocalNotificationType
    {
        CompleteDelivery,
        PotBonusReadyForCollect,
        ComeBack1,
        ComeBack2,
        ComeBack3,
        VipExpire
    }
}
