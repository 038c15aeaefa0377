using System;
using System.Collections.Generic;
using EZData;
using UniRx;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

/// <summary>
/// Short team notifications (a player invited to the party, an abuse report sent), shown one at a
/// time, each for NOTIFICATION_SECONDS or until closed.
/// </summary>
public class TeamNotificationPopup : Context, IDisposable
{
    public enum TeamNotificationType
    {
        UserInvited,
        AbuseReportSent
    }

    private const double NOTIFICATION_SECONDS = 3;

    private readonly Queue<KeyValuePair<UserPublishedInfo, TeamNotificationType>> _queue = new Queue<KeyValuePair<UserPublishedInfo, TeamNotificationType>>();
    private IDisposable _timer = Disposable.Empty;

    public void AddNotificationToQueue(UserPublishedInfo user, TeamNotificationType type)
    {
        _queue.Enqueue(new KeyValuePair<UserPublishedInfo, TeamNotificationType>(user, type));
        if (!Visible)
        {
            ShowNext();
        }
    }

    public void ClosePopup()
    {
        _timer.Dispose();
        Visible = false;
        ShowNext();
    }

    private void ShowNext()
    {
        if (_queue.Count == 0)
        {
            return;
        }

        var notification = _queue.Dequeue();
        switch (notification.Value)
        {
            case TeamNotificationType.UserInvited:
                Message = string.Format("{0} has been invited to your team", notification.Key.Nickname);
                break;
            case TeamNotificationType.AbuseReportSent:
                Message = "Your report has been sent. Thank you!";
                break;
        }
        Visible = true;
        _timer = Observable.Timer(TimeSpan.FromSeconds(NOTIFICATION_SECONDS)).Subscribe(_ => ClosePopup());
    }

    public void Dispose()
    {
        _timer.Dispose();
        _queue.Clear();
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    private readonly Property<string> _privateMessageProperty = new Property<string>();
    public Property<string> MessageProperty { get { return _privateMessageProperty; } }
    public string Message
    {
        get { return MessageProperty.GetValue(); }
        set { MessageProperty.SetValue(value); }
    }
}
