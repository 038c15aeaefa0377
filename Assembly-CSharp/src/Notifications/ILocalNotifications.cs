namespace Notifications
{
    /// <summary>
    /// Notifications scheduled on the device itself.
    /// </summary>
    public interface ILocalNotifications
    {
        void SheduleLocalNotifications();
        void CancelLocalNotifications();
    }
}
