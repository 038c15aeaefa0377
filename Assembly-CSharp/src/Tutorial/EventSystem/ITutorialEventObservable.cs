using UniRx;

namespace Tutorial.EventSystem
{
    /// <summary>
    /// A screen that raises one-time hints for TutorialEventHandler to show.
    /// </summary>
    public interface ITutorialEventObservable
    {
        Subject<TutorialEventInfo> TutorialEvent { get; }
    }
}
