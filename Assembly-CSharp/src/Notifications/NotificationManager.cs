/*
 * Exposes local notification scheduling but builds its LocalNotificationsSheduler only in
 * Configure, resolving ChestManager and StoreManager from the kernel at that point. Until
 * Configure has run, schedule and cancel calls are silently ignored.
 */
using QuaneRel.Chests;
using QuaneRel.Store;
using Ninject;
using UnityClient;

namespace Notifications
{
    public class NotificationManager : INotificationsManager, ILocalNotifications, IPushNotifications, UnityClient.IConfigurable
    {
        private readonly IKernel _kernel;
        private ILocalNotifications _localNotifications;

        public NotificationManager(IKernel kernel)
        {
            _kernel = kernel;
        }

        public void Configure()
        {
            _localNotifications = new LocalNotificationsSheduler(_kernel.Get<ChestManager>(), _kernel.Get<StoreManager>());
        }

        #region ILocalNotifications implementation

        public void SheduleLocalNotifications()
        {
            // This null check covers calls made before Configure.
            if (_localNotifications != null)
            {
                _localNotifications.SheduleLocalNotifications();
            }
        }

        public void CancelLocalNotifications()
        {
            if (_localNotifications != null)
            {
                _localNotifications.CancelLocalNotifications();
            }
        }

        #endregion
    }
}
