namespace Notifications
{
    /// <summary>
    /// Notifications sent to the device by the server.
    /// </summary>
    public interface IPushNotifications
    {
    }
}
