/*
 * Schedules Android local notifications for a player who has been away, for timed chests that
 * finish, and for the card store package refresh, and cancels them all again. A _scheduled flag
 * makes the two operations one-shot toggles: scheduling twice does nothing until a cancel clears
 * the flag. Every notification goes through Shedule, which drops delays of zero or less and gives
 * each notification a new id from IdFactory.
 */
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Chests;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Store;
using SA.Common.Pattern;
using SA.Common.Util;

namespace Notifications
{
    internal class LocalNotificationsSheduler : ILocalNotifications
    {
        private const string TITLE = "Heroes Rage";
        /// <summary>
        /// These are the two come-back delays, in seconds, the same unit Shedule receives
        /// elsewhere. Both are scheduled with the same message.
        /// </summary>
        private const int COME_BACK_1 = 108000;
        private const int COME_BACK_2 = 576000;

        private readonly ChestManager _chestManager;
        private readonly StoreManager _storeManager;

        private const string COME_BACK_LOCAL_NOTIFICATION = "COME_BACK_LOCAL_NOTIFICATION";
        private const string CHEST_READY_LOCAL_NOTIFICATION = "CHEST_READY_LOCAL_NOTIFICATION";
        private const string TALENTS_REFRESH_LOCAL_NOTIFICATION = "TALENTS_REFRESH_LOCAL_NOTIFICATION";
        private const string LOCALIZATION = "localization";

        /// <summary>
        /// True from a completed SheduleLocalNotifications until the next CancelLocalNotifications.
        /// </summary>
        private bool _scheduled;

        public LocalNotificationsSheduler(ChestManager chestManager, StoreManager storeManager)
        {
            _chestManager = chestManager;
            _storeManager = storeManager;
        }

        public void SheduleLocalNotifications()
        {
            if (_scheduled)
            {
                return;
            }

            SheduleComeBack();
            SheduleChestReady();
            SheduleTalentsRefresh();

            _scheduled = true;
        }

        public void CancelLocalNotifications()
        {
            if (!_scheduled)
            {
                return;
            }
            // Cancels through the manager's cancel-all call rather than by id, so the ids taken
            // from IdFactory are not kept here.
            Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
            _scheduled = false;
        }

        private void SheduleComeBack()
        {
            string message = Language.Get(COME_BACK_LOCAL_NOTIFICATION, LOCALIZATION);

            Shedule(message, COME_BACK_1);
            Shedule(message, COME_BACK_2);
        }

        private void SheduleChestReady()
        {
            if (_chestManager == null)
            {
                return;
            }

            string msg = Language.Get(CHEST_READY_LOCAL_NOTIFICATION, LOCALIZATION);

            // Only chests with a running TimeLock that are not daily count. Each one gets its own
            // notification, with the chest type name formatted into the localized message.
            IEnumerable<UserChest> chestsInFarming = _chestManager.UserChests.Where(ch => ch.TimeLock != null && !ch.ChestType.IsDaily);
            foreach (UserChest chest in chestsInFarming)
            {
                System.TimeSpan timeTillChestAvailable = _chestManager.GetTimeTillChestAvailable(chest);
                // The cast truncates TotalSeconds, so a chest with 0.7 s left yields 0 and Shedule
                // skips it.
                Shedule(string.Format(msg, chest.ChestType.Name), (int) timeTillChestAvailable.TotalSeconds);
            }
            if (!_chestManager.HasNextDailyChest)
            {
                return;
            }

            // The daily chest passes a fixed name where the other chests pass their chest type
            // name.
            Shedule(string.Format(msg, "Wooden"), (int)_chestManager.NextDailyChestDelay.TotalSeconds);
        }

        private void SheduleTalentsRefresh()
        {
            if (_storeManager == null)
            {
                return;
            }

            QuaneRel.Client.Store.StorePackageCombined talentPackage = _storeManager.GetAllStorePackages().FirstOrDefault(p => p.StoreItemType == StoreItemType.Cards);

            if(talentPackage == null || talentPackage.GenerationTime == null)
            {
                return;
            }

            string msg = Language.Get(TALENTS_REFRESH_LOCAL_NOTIFICATION, LOCALIZATION);

            // Talents refresh one day after the package's GenerationTime. A package generated 10
            // hours ago gives 14 hours of delay, or 50400 seconds; one older than a day gives a
            // negative delay that Shedule drops.
            System.DateTime _refreshTalentsTime = talentPackage.GenerationTime.Value.AddDays(1);

            Shedule(msg, (int)(_refreshTalentsTime - System.DateTime.UtcNow).TotalSeconds);
        }

        /// <summary>
        /// time is the delay in seconds. Zero or negative means the moment has already passed, so
        /// nothing is scheduled.
        /// </summary>
        private void Shedule(string message, int time)
        {
            if (time <= 0)
            {
                return;
            }

            AndroidNotificationBuilder notification = new AndroidNotificationBuilder(IdFactory.NextId, TITLE, message, time);
            Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(notification);
        }
    }
}
