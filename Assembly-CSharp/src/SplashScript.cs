/*
 * Persistent splash and loading screen: the first instance survives scene loads, and any later
 * instance destroys itself. Each frame it shows the UI while a level loads with the hero selector
 * hidden, or whenever Visible is set. It eases the shown percentage toward targets set through
 * LoadingProgress. Client status changes pick the info text and those targets.
 */
using System;
using ExitGames.Client.Photon;
using QuaneRel.Client;
using QuaneRel.Client.Serialization;
using Ninject;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;
using DG.Tweening;
using QuaneRel.Db.Model.Entities;

public class SplashScript : MonoBehaviour, IDestoyable
{
    public NguiDataContext RootContext;
    private QuaneRelClient _client;
    private GameObject ui;
    public static SplashScript singleton = null;
    private SplashContext context;
    private const int tipMin = 1;
    private const int tipMax = 39;
    private float lastTime;
    private float loadingProgress = 0;
    public bool Visible { get; set; }
    private float currLoadingProgress = 0;
    private float loadingProgressMin = 0;
    private float loadingProgressMax = 0;
    private float velocity = 20;
    private float endProgressTime = -1;
    private float progressTime = -1;

    void Awake()
    {
        if (singleton != null)
        {
            Destroy(this.gameObject);
            return;
        }
        singleton = this;
        DontDestroyOnLoad(this.gameObject);
        ui = transform.GetChild(0).gameObject;

        var kernel = UnityInjector.GetNewKernel(new SplashModule());
        context = kernel.Get<SplashContext>();

        LoadingProgress(0);

        RootContext.SetContext(context);

        // The integer Random.Range excludes its upper bound, so tip keys 1 to 38 can be drawn.
        Tips(Language.Get(UnityEngine.Random.Range(tipMin, tipMax).ToString(), "localization"));
        context.Screen = Vector3.right * Screen.width / 2;
        context.ScreenWidth = Screen.width;
    }
    void Start()
    {
    }

    public bool IsHeroSelectorVisible { get; set; }
    private void Update()
    {
        // Subscribes once, as soon as the network client exists; after that _client is non-null
        // and this check is skipped.
        if (_client == null && NetworkManager.Instance != null && NetworkManager.Instance.Client != null)
        {
            _client = NetworkManager.Instance.Client;
            _client.OnStatusChangedHandler += OnStatusChangedHandler;
        }

        // && binds tighter than ||, so Visible alone is enough to show the UI.
        var needVisible = Application.isLoadingLevel && !IsHeroSelectorVisible || Visible;
        ui.SetActive(needVisible);

        if (needVisible)
        {

            float time = Time.realtimeSinceStartup;

            if (endProgressTime > time)
            {
                // The remaining fraction goes from 1 to 0, so the value moves from min to max.
                // With min 60, max 90 and 10 seconds, 5 seconds in gives 75.
                currLoadingProgress = Mathf.Lerp(loadingProgressMax, loadingProgressMin, (endProgressTime - time) / (progressTime));
                context.LoadingProgress = Mathf.RoundToInt(currLoadingProgress);
            }
            else if (currLoadingProgress < loadingProgress)
            {
                // The step uses the time since the last visible frame, so after the UI was hidden
                // the first step can be large. MoveTowards never passes the target.
                currLoadingProgress = Mathf.MoveTowards(currLoadingProgress, loadingProgress, (time - lastTime) * velocity);
                context.LoadingProgress = Mathf.RoundToInt(currLoadingProgress);
            }

            lastTime = time;
        }
    }

    public void Info(string info)
    {
        context.Info = info;
    }
    public void Tips(string info)
    {
        context.Tips = info;
    }
    public void LoadingProgress(float loadingProgress)
    {
        // Takes a fraction from 0 to 1, so 0.3 becomes 30. A target below the shown value restarts
        // the bar from 0: going from 90 to 30 climbs from 0 again and takes 1.5 seconds at 20 per
        // second.
        this.loadingProgress = (int)(loadingProgress * 100);
        if (currLoadingProgress > this.loadingProgress)
        {
            currLoadingProgress = 0;
        }
    }
    public void LoadingProgress(float loadingProgressMin, float loadingProgressMax, float time)
    {
        this.endProgressTime = Time.realtimeSinceStartup + time;
        this.loadingProgressMin = loadingProgressMin * 100;
        this.loadingProgressMax = loadingProgressMax * 100;
        this.progressTime = time;
    }

    /// <summary>
    /// Ignores the event arguments and reads the client's current state; states not listed leave
    /// text and progress unchanged.
    /// </summary>
    private void OnStatusChangedHandler(object sender, ValueChangedEventArgs<StatusCode> newStateEventArg)
    {
        switch (NetworkManager.Instance.Client.State)
        {
            case ClientState.Joining:
                Info("Joining...");
                LoadingProgress(0.6f);
                break;

            case ClientState.Authenticated:
                Info("Others should launch!");
                LoadingProgress(0.6f, 0.9f, 10);
                break;

            case ClientState.DisconnectingFromGameserver:
                Info("Leaving match...");
                break;

            case ClientState.Disconnecting:
                Info("Quitting...");
                break;

            case ClientState.ConnectingToMasterserver:
                Info("Master attained.");
                LoadingProgress(0.3f);
                break;
        }
    }

    void OnDestroy()
    {
        if (_client != null)
        {
            _client.OnStatusChangedHandler -= OnStatusChangedHandler;
        }
    }

    public void Destroy()
    {
        if (_client != null)
        {
            _client.OnStatusChangedHandler -= OnStatusChangedHandler;
        }
        Destroy(this.gameObject);
        // Clearing the static reference lets a later SplashScript register in Awake instead of
        // destroying itself.
        singleton = null;
    }
}
