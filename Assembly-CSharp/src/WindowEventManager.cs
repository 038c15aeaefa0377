/*
 * Holds public subjects that other UI code can push profile and guild window requests into. Both
 * profile subjects are routed to ShowStat, which opens the stat panel unless the current window is
 * the guild research window.
 */
using System;
using QuaneRel.Db.Model.Entities;
using UniRx;
using UnityClient.UI;

public class WindowEventManager : IDisposable
{
    private readonly IWindowsHandler _windowsHandler;
    public readonly ISubject<User.PublishedInfo> OpenActualUserProfileQuery = new Subject<User.PublishedInfo>();
    public readonly ISubject<Guild.PublishedInfo> OpenActualOrdenProfileQuery = new Subject<Guild.PublishedInfo>();
    
    public readonly ISubject<bool> ShowCreateOrdenQuery = new Subject<bool>();
    public readonly ISubject<bool> ShowSearchOrdenQuery = new Subject<bool>();
    public readonly ISubject<bool> ShowChatInboxQuery = new Subject<bool>();

    private readonly CompositeDisposable _disposables = new CompositeDisposable();
    
    public WindowEventManager(IWindowsHandler windowsHandler)
    {
        _windowsHandler = windowsHandler;        
        OpenActualUserProfileQuery.Subscribe(_ => ShowStat());
        OpenActualOrdenProfileQuery.Subscribe(_ => ShowStat());
    }

    private void ShowStat()
    {
        // When the current window is GuildResearch, a profile request leaves that window in place
        // and opens nothing.
        if(_windowsHandler.Current.Type != WindowType.GuildResearch) _windowsHandler.ShowWindowByName(WindowType.StatPanel);
    }

    public void Dispose()
    {
        _disposables.Clear();
    }
}
