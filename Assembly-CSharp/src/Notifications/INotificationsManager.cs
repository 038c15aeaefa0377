using UnityClient;

namespace Notifications
{
    /// <summary>
    /// Configured after authentication; schedules local notifications when the game pauses and
    /// cancels them when it resumes.
    /// </summary>
    public interface INotificationsManager : ILocalNotifications, IConfigurable
    {
    }
}
