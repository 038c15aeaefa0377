/*
 * Drives a loading screen that persists across scenes. Callers show or hide it and set progress
 * goals. Each frame, Update moves the displayed percentage toward the goal, either linearly over a
 * set duration or at a capped rate, and writes the rounded value into the bound LoadingContext.
 * After Hide, while the splash object is still active, the final step fills the bar to 100,
 * enables the slide animator, then tears the splash down and raises OnSplashHidden. Client state
 * changes push info text, progress goals and the battle-ready flag; the handler follows whichever
 * network client is current.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Shared;
using QuaneRel.Utils;
using Match;
using UnityClient.GameMatch;
using UnityClient.Unsorted;
using UnityEngine;

public class LoadingManager : MonoBehaviour, IDestoyable
{
    public static LoadingManager singleton;

    private const float SPLASH_FINAL_DELAY = 1;

    /// <summary>
    /// Percentage points per real-time second that UpdateSplash advances the bar when no timed
    /// animation is running; for example, 0.5 s between frames moves it 10 points.
    /// </summary>
    private const float PROGRESS_SPEED = 20;


    #region Event

    private Action _OnSplashHidden;

    /// <summary>
    /// Add and remove use a compare-and-swap loop, so concurrent subscriptions never lose a
    /// handler: the combined delegate is retried until no other thread has replaced the field in
    /// between.
    /// </summary>
    public event Action OnSplashHidden
    {
        add 
        {
            Action _tmp;
            do
            {
                _tmp = _OnSplashHidden;
            } while (System.Threading.Interlocked.CompareExchange(ref _OnSplashHidden, _tmp + value, _tmp) != _tmp);
        }
        remove
        {
            Action _tmp;
            do
            {
                _tmp = _OnSplashHidden;
            } while (System.Threading.Interlocked.CompareExchange(ref _OnSplashHidden, _tmp - value, _tmp) != _tmp);
        }
    }
    #endregion

    private const int tipMinNumber = 1;
    private const int tipMaxNumber = 39;

    private bool active;

    public bool IsResourceLoading { get; set; }

    public bool IsHeroLoading { get; set; }

    public bool WaitDisconnect { get; set; }

    public bool UpdateEnabled { get; set; }

    public bool Active
    {
        get { return active; }
        // The private setter keeps the connection popup's activation in step with this flag.
        private set
        {
            active = value;
            _context.ConnectionPopup.Activated = value;
        }
    }
    
    private LoadingContext _context;
    private NguiDataContext _rootContext;
    public LoadingContext Context
    {
        get { return _context; }
    }

    /// <summary>
    /// Re-runs Init on every LocalizationTextBinder under the root context, inactive ones included,
    /// so bound text picks up the current language.
    /// </summary>
    public void ReinitLanguage()
    {
        var _localizationTextBinders = _rootContext.GetComponentsInChildren<LocalizationTextBinder>(true);
        foreach (var _binder in _localizationTextBinders)
        {
            _binder.Init();
        }
    }

    private QuaneRel.Client.QuaneRelClient _client;

    #region UI

    [SerializeField] private GameObject _splashUI;
    [SerializeField] private GameObject _loadingUI;

    [SerializeField] private Animator _slideAnimator;
    public UnityEngine.UI.Slider ProgressBar;
    public UnityEngine.UI.Slider PlaytagonProgressBar;

    #endregion

    private bool _visible;

    /// <summary>
    /// End of a timed progress animation in realtimeSinceStartup seconds; -1 means no timed
    /// animation, and UpdateSplash then falls back to rate-limited easing.
    /// </summary>
    private float _progressEndTime = -1;

    private float _progressDuration = -1;

    private float _loadingEndTime;

    /// <summary>
    /// Goal, current and start progress are kept on a 0–100 scale, while callers pass 0–1
    /// fractions.
    /// </summary>
    private float _goalProgress;

    private float _currProgress;

    private float _startProgress;

    private bool _bundleLoading;

    private int _bundleCount;
    private int _bundleIndex;
    private string _bundleName = String.Empty;

    private float _lastTime;

    /// <summary>
    /// Makes the splash visible and clears the hero and resource loading flags. An optional
    /// fraction snaps the bar at once. UpdateSplash runs immediately, so the splash is active
    /// without waiting for the next frame.
    /// </summary>
    public void Show(float? progress = null, string info = null)
    {
        _visible = true;
        IsHeroLoading = IsResourceLoading = false;
        if (progress != null)
            SetProgressNow(progress.Value);
        if (info != null)
            SetInfo(info);

        UpdateSplash();
    }

    public void Hide()
    {
        _visible = false;
    }

    public void SetTutorialSplash()
    {
        _context.Splash = TextureLoader.LoadTutorialSplash();
        _context.TipsVisible = false;
        _context.TutorHUDVisible = true;
    }

    public void SetRegularSplash()
    {
        _context.Splash = TextureLoader.LoadSplash();
        _context.TipsVisible = false;
        _context.TutorHUDVisible = false;
    }

    public void SetInfo(string info)
    {
    }

    public void SetBattleReady(bool value)
    {
        _context.BattleReady = value;
    }

    public void SetTips(string info)
    {
        _context.Tips = info;
    }

    public void SetLoading(bool value)
    {
    }

    /// <summary>
    /// Sets current and goal together, truncated to a whole percentage, so no easing follows; for
    /// example, 0.456 becomes 45.
    /// </summary>
    public void SetProgressNow(float value)
    {
        _currProgress = _goalProgress = (int) (value*100f);
        _context.LoadingProgress = (int) (value*100f);
    }

    /// <summary>
    /// Sets a goal that Update reaches at PROGRESS_SPEED and cancels any timed animation;
    /// resetToZero restarts the bar from 0. Easing only moves upward, so a goal below the current
    /// value leaves the bar where it is.
    /// </summary>
    public void SetProgress(float goalValue, bool resetToZero = false)
    {
        if (resetToZero)
        {
            _currProgress = 0;
            _context.LoadingProgress = 0;
        }
        _goalProgress = ((int)(goalValue * 100.0f));
        _progressEndTime = -1;
    }

    /// <summary>
    /// Starts a linear animation from startValue to goalValue over duration real seconds, but only
    /// while the bar is below the goal, so it never pulls the bar back. Example: (0.2, 0.6, 2)
    /// called at time 10 shows 40 at time 11 and 60 from time 12.
    /// </summary>
    public void SetProgress(float startValue, float goalValue, float duration)
    {
        if (_currProgress < goalValue * 100)
        {
            _startProgress = startValue * 100;
            _goalProgress = goalValue * 100;
            _progressEndTime = Time.realtimeSinceStartup + duration;
            _progressDuration = duration;
        }
    }

    /// <summary>
    /// Starting a bundle phase zeroes the bar. In either case the bundle counter and last name
    /// reset, and the bundle slider follows the flag. While _bundleLoading is set,
    /// TryHideGardatixSplash keeps the overlay up.
    /// </summary>
    public void SetBundleLoading(bool value, int bundleCount = 0)
    {
        if (value == true)
        {
            SetProgressNow(0);
        }
        else
        {
            SetInfo(String.Empty);
        }
        _bundleCount = bundleCount;
        _bundleIndex = 0;
        _bundleName = String.Empty;
        _bundleLoading = value;
        _context.BundleSliderVisible = value;
    }

    /// <summary>
    /// Advances the bundle index once per new bundle name, capped at _bundleCount, then snaps the
    /// bar to that download's 0–1 progress, so the bar restarts for each bundle.
    /// </summary>
    public void SetBundleProgress(KeyValuePair<string, WWW> bundle)
    {
        int idHash = bundle.Key.GetHashCode();
        if (!_bundleName.Equals(bundle.Key))
        {
            _bundleIndex = Math.Min(_bundleIndex + 1, _bundleCount);
            _bundleName = bundle.Key;
            SetInfo(String.Format(Language.Get("LOADING_INFO_LOADING_BUNDLE", "localization"), bundle.Key));
        }
        SetProgressNow(bundle.Value.progress);
    }


    private float _splashStartTime = -1;

    /// <summary>
    /// Two-stage timer. Once the platform splash screen has finished, it arms a deadline 2 real
    /// seconds ahead. After that deadline, and only when no bundle loading is running, it hides the
    /// Gardatix overlay.
    /// </summary>
    private void TryHideGardatixSplash()
    {
        if (_context.GardatixVisible)
        {
            if (_splashStartTime > 0)
            {
                if (_splashStartTime < Time.realtimeSinceStartup && !_bundleLoading)
                {
                    _context.GardatixVisible = false;
                }
            }
            else
            {
                if (!Application.isShowingSplashScreen)
                {
                    _splashStartTime = Time.realtimeSinceStartup + 2;
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame because the network client can be replaced. It moves the state handler from
    /// the old instance to the new one, so events arrive from exactly one client.
    /// </summary>
    private void SubscribeToActiveClient()
    {
        if (NetworkManager.Instance != null && NetworkManager.Instance.Client != null)
        {
            if (_client != NetworkManager.Instance.Client)
            {
                if (_client != null)
                {
                    _client.OnStateChangedHandler -= OnStateChangedHandler;
                }
                _client = NetworkManager.Instance.Client;
                _client.OnStateChangedHandler += OnStateChangedHandler;
            }
        }
    }

	/// <summary>
	/// Forces the splash on and the loading overlay off, then advances the bar. A timed animation
	/// interpolates by the remaining time; otherwise the bar moves toward the goal at
	/// PROGRESS_SPEED over the real time since the previous call.
	/// </summary>
	private void UpdateSplash()
	{
		if (!_splashUI.activeInHierarchy)
		{
			_splashUI.SetActive(true);
		}
		if (_loadingUI.activeInHierarchy)
		{
			_loadingUI.SetActive(false);
		}

		float currentTime = Time.realtimeSinceStartup;
		if (_progressEndTime > 0)
		{
			if (_progressEndTime < currentTime)
			{
				_progressEndTime = -1;
				_currProgress = _goalProgress;
			}
			else
			{
				// t is 1 at the start and 0 at the end, so lerping from goal to start runs the bar
				// from _startProgress up to _goalProgress.
				_currProgress = Mathf.Lerp(_goalProgress, _startProgress, (_progressEndTime - currentTime) / _progressDuration);
			}
			
			_context.LoadingProgress = Mathf.RoundToInt(_currProgress);
		}
		else
		{
			if (_currProgress < _goalProgress)
			{
				_currProgress = Mathf.MoveTowards(_currProgress, _goalProgress, (currentTime - _lastTime)*PROGRESS_SPEED);
				_context.LoadingProgress = Mathf.RoundToInt(_currProgress);
			}
		}
		// This timestamp sets the time step for the next rate-limited move.
		_lastTime = Time.realtimeSinceStartup;

		// Clearing the final timer means a later Hide starts the closing sequence from scratch.
		_startTimeOfFinal = -1;
	}
	
	private bool _delayForSplashHide = true;

    public bool DelayForSplashHide
	{
		set
		{
			_delayForSplashHide = value;
		}
	}

	private float _startTimeOfFinal = -1;

	/// <summary>
	/// Runs each frame after Hide while the splash is still active. The first call fills the bar to
	/// 100, enables the slide animator and records a deadline SPLASH_FINAL_DELAY seconds ahead; the
	/// following call hides the splash.
	/// </summary>
	private void UpdateSplashFinal()
	{
		if (_loadingUI.activeInHierarchy)
		{
			_loadingUI.SetActive(false);
		}

		if (_startTimeOfFinal < 0)
		{
			_currProgress = 100;
			_context.LoadingProgress = 100;
			_slideAnimator.enabled = true;
			_startTimeOfFinal = Time.realtimeSinceStartup + SPLASH_FINAL_DELAY;
		}
		else
		{
			if (_startTimeOfFinal < Time.realtimeSinceStartup && _delayForSplashHide)
			{
				HideSplash();
			}
			else
			{
				HideSplash();
			}
		}
	}

	/// <summary>
	/// Rewinds the slide animator to its start and evaluates it once before disabling it, so the
	/// next showing begins from the first frame. It then deactivates the splash, clears
	/// battle-ready and the final timer, and raises OnSplashHidden.
	/// </summary>
	private void HideSplash()
	{
		_slideAnimator.ForceStateNormalizedTime(0f);
		_slideAnimator.Update(0f);
		_slideAnimator.enabled = false;
		_splashUI.SetActive(false);

		SetBattleReady(false);

		_startTimeOfFinal = -1;
        if (_OnSplashHidden != null) _OnSplashHidden();
	}

    /// <summary>
    /// The loading overlay shows only while _loadingEndTime lies in the future; once that time has
    /// passed, the value is reset to -1 so the overlay stays off.
    /// </summary>
    private void UpdateLoading()
    {
        if (_loadingEndTime > 0 && _loadingEndTime < Time.realtimeSinceStartup)
        {
            _loadingEndTime = -1;
        }
        _loadingUI.SetActive(_loadingEndTime > 0);
    }

    /// <summary>
    /// Maps client states to loading feedback. Connected to the game server sets a 30% goal; Joined
    /// sets 80% and marks the battle ready; connecting to the master clears WaitDisconnect. Other
    /// states only change the info text or nothing.
    /// </summary>
    private void OnStateChangedHandler(object sender, ValueChangedEventArgs<QuaneRel.Client.ClientState> state)
    {
        switch (state.Value)
        {
            case QuaneRel.Client.ClientState.Joining:
                {
                    SetInfo(Language.Get("LOADING_INFO_LOADING", "localization"));
                    break;
                }
            case QuaneRel.Client.ClientState.ConnectingToMasterserver:
                {
                    WaitDisconnect = false;
                    break;
                }
            case QuaneRel.Client.ClientState.ConnectingToGameserver:
                {
                    break;
                }
            case QuaneRel.Client.ClientState.ConnectedToMaster:
                {
                    break;
                }
            case QuaneRel.Client.ClientState.Joined:
                {
                    SetProgress(0.8f, false);
                    SetBattleReady(true);
                    break;
                }
            case QuaneRel.Client.ClientState.Disconnecting:
                {
                    SetInfo(Language.Get("QUITING", "localization"));
                    break;
                }
            case QuaneRel.Client.ClientState.ConnectedToGameserver:
                {
                    SetInfo(Language.Get("LOADING_INFO_CONNECTED_TO_MASTER", "localization"));
                    SetProgress(0.3f);
                    break;
                }
        }
    }



    /// <summary>
    /// Registers the singleton, keeps the object across scene loads, builds the LoadingContext
    /// through a Ninject kernel and binds it to the NGUI data context. Most members use _context,
    /// so they depend on Awake having run.
    /// </summary>
    void Awake()
    {
        singleton = this;
        DontDestroyOnLoad(gameObject);
        _context = new Ninject.StandardKernel(new UnityNinjectSettings(), new LoadingModule()).Get<LoadingContext>();
        _context.ProgressBar = ProgressBar;
        _context.PlaytagonProgressBar = PlaytagonProgressBar;
        _rootContext = GetComponent<NguiDataContext>();
        _rootContext.SetContext(_context);
    }

    /// <summary>
    /// The client subscription and the overlay timer run first. Then either the visible progress
    /// step runs or, once hidden, the final sequence, which stops after HideSplash deactivates the
    /// splash object.
    /// </summary>
    void Update()
    {
        SubscribeToActiveClient();
        TryHideGardatixSplash();
        if (_visible)
            UpdateSplash();
        else if (_splashUI.activeInHierarchy)
            UpdateSplashFinal();
        UpdateLoading();
    }

    /// <summary>
    /// Unsubscribing stops the client from calling back into a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (_client != null)
        {
            _client.OnStateChangedHandler -= OnStateChangedHandler;
        }
    }

    /// <summary>
    /// Destroy(gameObject) resolves to the static Object overload, not to this parameterless
    /// method.
    /// </summary>
    public void Destroy()
    {
        _context.ConnectionPopup.Destroy();
        Destroy(gameObject);
    }
}
