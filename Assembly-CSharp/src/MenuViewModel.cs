using System;
using Ninject;
using UniRx;
using UnityClient.Management;

/// <summary>
/// Menu-wide helpers for code built outside the kernel: the game's kernel, delayed actions and the
/// start of a match's loading.
/// </summary>
public class MenuViewModel
{
    private static MenuViewModel _instance;

    public static MenuViewModel Instance
    {
        get { return _instance ?? (_instance = new MenuViewModel()); }
    }

    /// <summary>
    /// Set by MainEntryPoint once it has built the kernel.
    /// </summary>
    public IKernel Kernel { get; set; }

    /// <summary>
    /// Runs the action on the main thread after delayInMillisec.
    /// </summary>
    public void Schedule(Action action, float delayInMillisec)
    {
        Observable.Timer(TimeSpan.FromMilliseconds(delayInMillisec)).Subscribe(_ => action());
    }

    /// <summary>
    /// Loads the loading scene, which then loads LevelLoader.LevelForLoad.
    /// </summary>
    public void LaunchLoadingScene()
    {
        Kernel.Get<IApplicationStateConteroller>().LoadMatch();
    }
}
