/*
 * Runs the startup screen: it sets the target frame rate to 30, loads the optional Ndatapaths text
 * asset into NdataPathHandler, then uses timers to show a splash and, on a first start, an age
 * confirmation. On later starts the main scene loads four seconds after Initialize with no input;
 * on a first start it loads only once the confirmation is accepted.
 */
using System;
using QuaneRel.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityClient;

public class EntryHandler{
    private ConnectionContext _connectionContext;
    private readonly CompositeDisposable _commonDisposables = new CompositeDisposable();
    private readonly CompositeDisposable _gcDisposables = new CompositeDisposable();

    public void Initialize(ConnectionContext connectionContext)
    {
        _connectionContext = connectionContext;
        Application.targetFrameRate = 30;
        ApplyDefaultPrefs();
        
        var ndataPathsFile = Resources.Load("Ndatapaths") as TextAsset;
        if (ndataPathsFile != null){
            var path = new NdataPathSerializer().Deserialize(ndataPathsFile.text);
            NdataPathHandler.Instance = path;
        }
        
        InitTimers();
    }

    private void InitTimers()
    {
        Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ =>
        {
            var splashPath = TextureLoader.LoadSplash();
            _connectionContext.ConnectionSplash.Splash = splashPath;
            _connectionContext.ConnectionSplash.Visible = true;

            if (_connectionContext.Underage.IsFirstStart)
            {
                _connectionContext.Underage.OnAccept += Underage_OnAccept;
                _connectionContext.Underage.Visible = true;
            }
        }).AddTo(_commonDisposables);

        // This check runs when InitTimers is called, not when a timer fires, so the automatic
        // four-second load is set up only if the flag was already cleared at startup.
        if (!_connectionContext.Underage.IsFirstStart)
        {
            Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ =>
            {
                _gcDisposables.Dispose();
                SceneManager.LoadScene("main");
            }).AddTo(_commonDisposables);
        }
    }

    private void Underage_OnAccept()
    {
        _connectionContext.Underage.IsFirstStart = false;
        // Unsubscribing keeps a repeated accept from loading the scene again.
        _connectionContext.Underage.OnAccept -= Underage_OnAccept;
        SceneManager.LoadScene("main");
    }

    private void ApplyDefaultPrefs(bool initNotifyManager = false)
    {
        if (SettingsDataSerializer.Instance.SettingsData.NotificationsEnabled == -1){
			if (initNotifyManager) {
				LocalNotificationManager.Instance.Init ();
			}
        }
    }

    public void Destroy()
    {
        // Clear disposes the pending timers, so a scene load that has not fired yet is cancelled.
        _commonDisposables.Clear();
    }
}
