/*
 * Holds a qualifier and a notification count, and can re-check its notifications.
 */
namespace UnityClient.Common
{
    public interface INotifiable
    {
        string Qualifier { get; set; }
        int Notifications { get; set; }

        void CheckNotification();
    }
}
