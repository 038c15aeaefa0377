/*
 * Runs the main menu screen as an EZData binding context. It holds the child screens and popups as
 * bindable variables, copies window visibility reported by the windows handler into per-window
 * bool properties, and turns reminder streams into badge values. The constructor subscribes the
 * reminder streams. Ninject then sets the injected properties, and many of their setters register
 * a window's visibility property in one shared lookup. Initialize wires the window and
 * registration events, and InitScreens configures the child screens, some on staggered timers, and
 * starts a per-frame Escape check. Dispose removes these subscriptions and handlers.
 */
using UnityEngine;
using UniRx;
using EZData;

/// <summary>
/// Besides being a binding context, the class is a Ninject IInitializable, so Initialize runs after
/// injection; it is IDisposable for teardown; and it implements IVisibleProperty through the
/// VisibleProperty getter further down.
/// </summary>
public class MenuContext : EZData.Context, Ninject.IInitializable, System.IDisposable, UnityClient.UI.IVisibleProperty
{
	/// <summary>
	/// Read only through Client.User.DbEntity, both to publish the user's info and to test whether
	/// a nickname exists.
	/// </summary>
	private readonly UnityClient.INetworkManager _networkManager;
	/// <summary>
	/// Stored under the interface type although the constructor asks for the concrete
	/// BadgeCounterReminder; only its three reactive streams are used.
	/// </summary>
	private readonly UnityClient.ITalentReminderInfo _badgeReminder;
	/// <summary>
	/// One shared popup instance, re-initialised on each Escape press, so its callbacks always
	/// belong to the latest press.
	/// </summary>
	private readonly DialogPopup _dialogPopup;

	/// <summary>
	/// Raised once, from the last of the three InitScreens timers, after ChestScreen.Configure has
	/// run; it stays silent if the context is disposed before that timer fires.
	/// </summary>
	public System.Action OnScreensInited;

	/// <summary>
	/// Holds the reminder subscriptions made in the constructor and the three InitScreens timers.
	/// Disposing or clearing it therefore also cancels any timer that has not fired yet.
	/// </summary>
	private readonly UniRx.CompositeDisposable _disposables = new UniRx.CompositeDisposable();
	/// <summary>
	/// Starts as the empty disposable, so Dispose can call Dispose on it even when InitScreens
	/// never ran.
	/// </summary>
	private System.IDisposable _updateDisposable = UniRx.Disposable.Empty;
	/// <summary>
	/// Maps each window type to the bool property that mirrors its visibility. It is filled by
	/// Initialize (Main) and by the injected property setters. WindowsHandler_OnWindowUpdated looks
	/// up this map for every update, so a window type that was never registered throws
	/// KeyNotFoundException there.
	/// </summary>
	private readonly System.Collections.Generic.Dictionary<UnityClient.UI.WindowType, EZData.Property<bool>> _properties = new System.Collections.Generic.Dictionary<UnityClient.UI.WindowType, EZData.Property<bool>>();

	/// <summary>
	/// Only constructor-injected dependencies are available here; the [Ninject.Inject] properties
	/// are still null until the container sets them after construction.
	/// </summary>
	public MenuContext(UnityClient.INetworkManager networkManager, UnityClient.BadgeCounterReminder badgeReminder, DialogPopup dialogPopup)
	{
		_networkManager = networkManager;
		_badgeReminder = badgeReminder;
        _dialogPopup = dialogPopup;

		// Runs in the constructor, after field initialisers, so _disposables already exists. The
		// badge properties it writes to are readonly fields that are also created before the body
		// runs.
		SubscribeReminders();
	}

	/// <summary>
	/// Uses UserNamePurchaser, which is an injected property, so this must run after property
	/// injection; Ninject calls IInitializable.Initialize at that point.
	/// </summary>
	public void Initialize()
	{
		// Main is registered here rather than in a setter because its property belongs to this
		// class; adding Main a second time would make Dictionary.Add throw.
		_properties.Add(UnityClient.UI.WindowType.Main, MainVisibleProperty);
		// From here on every window update reported by the handler is copied into the matching
		// _properties entry; Dispose removes this handler.
		WindowsHandler.OnWindowUpdated += WindowsHandler_OnWindowUpdated;
		UserNamePurchaser.OnUserRegisterSuccessfull += SetUserData;

		// Each time the main menu becomes visible, the published user info is refreshed from the
		// network client.
		MainVisibleProperty.OnChange += OnMenuVisibleChange;

		// Reads the stored settings once. Later changes to UnderAge are not reflected until
		// Initialize runs again.
		Adult = !UnityClient.SettingsDataSerializer.Instance.SettingsData.UnderAge;
	}

	/// <summary>
	/// Publishes user data at once, then staggers three screen set-ups at 500, 1000 and 1500 ms.
	/// The order matters: Talents reads HeroesPickScreen.HeroIdSelected, so it runs after
	/// HeroesPickScreen.Init.
	/// </summary>
	public void InitScreens()
	{
		SetUserData();

		// With 500 ms as the base, TALENT_TIMER is 1000 ms and CHEST_TIMER is 1500 ms, giving a
		// fixed 500 ms gap between the three steps.
		const int HERO_PICK_TIMER = 500;
		const int TALENT_TIMER = HERO_PICK_TIMER * 2;
		const int CHEST_TIMER = HERO_PICK_TIMER * 3;

        // Each Observable.Timer fires once after its delay. AddTo ties it to _disposables, so
        // disposing the context before it fires cancels the callback. The local variables are not
        // used again.
        var timerForHeroes = UniRx.Observable
			.Timer(System.TimeSpan.FromMilliseconds(HERO_PICK_TIMER))
			.Subscribe(_ => { HeroesPickScreen.Init(); })
			.AddTo(_disposables);

		// Passes the hero id that HeroesPickScreen holds at the 1000 ms mark, which is after the
		// 500 ms Init step.
		var timerForTalent = UniRx.Observable
			.Timer(System.TimeSpan.FromMilliseconds(TALENT_TIMER))
			.Subscribe(_ => { Talents.Configure(HeroesPickScreen.HeroIdSelected); })
			.AddTo(_disposables);

		// This is the last of the staggered steps, so OnScreensInited is a signal that all three
		// delayed configurations have run.
		var timerForChest = UniRx.Observable
			.Timer(System.TimeSpan.FromMilliseconds(CHEST_TIMER))
			.Subscribe(_ =>
			{
				ChestScreen.Configure();
				// The null check skips the call when no listener is attached; the delegate is a
				// public field, so any code can replace it.
				if (OnScreensInited != null)
				{
					OnScreensInited();
				}
			})
			.AddTo(_disposables);

		// These screens are configured at once, without timers, and before the per-frame update
		// starts.
		Chat.Configure();
		FriendsBoard.Configure();
		this.FriendRequestPopup.Configure();
		Lobby.Configure();
		JoinBattleRequestPopup.Configure();
        ExtraBlock.Configure();

		// Starts a per-frame stream that calls InternalUpdate only on frames where MainVisible is
		// true. The subscription is kept in _updateDisposable, not in _disposables, and Dispose
		// releases it first.
		_updateDisposable = UniRx.Observable
			.EveryUpdate()
			.Where(p => MainVisible)
			.Subscribe(p => InternalUpdate());


		// Removing the handler before adding it keeps a single subscription when InitScreens runs
		// more than once; removing a handler that is not attached does nothing.
		HeroesPickScreen.OnHeroChosen -= OnNewHeroChosen;
		HeroesPickScreen.OnHeroChosen += OnNewHeroChosen;
	}

	/// <summary>
	/// Loads the chosen hero's sprite before rebuilding the talent list, then posts on the global
	/// bus so other listeners learn of the new hero.
	/// </summary>
	private void OnNewHeroChosen(int heroID)
	{
		Talents.LoadHeroSprite(heroID);
		Talents.InitTalents();

		// Posts an empty message; receivers get only the fact that a hero was chosen, not its id.
		UnityClient.Messaging.MessageBus.Global.Post(this, new NewHeroChooseMessage());
	}

	/// <summary>
	/// Fires on every change of MainVisibleProperty but acts only on the change to visible; hiding
	/// the menu does nothing.
	/// </summary>
	private void OnMenuVisibleChange()
	{
		if (MainVisible)
		{
			SetUserData();
		}
	}

	/// <summary>
	/// Called each frame while the main menu is visible. GetKey reports true on every frame the key
	/// is held, so the popup's Init and Show run once per such frame, not once per press.
	/// </summary>
	private void InternalUpdate()
	{
		// The first callback returns true and does nothing else. The second quits the application,
		// which in the Unity editor has no effect.
		if (UnityEngine.Input.GetKey(KeyCode.Escape))
		{
			//dialog popup
			_dialogPopup.Init(
				() => true,
				() => { Application.Quit(); return true; },
				DialogPopup.ButtonColor.GREEN
			);

			// The five localised strings come from the "localization" table; the stay label is
			// passed before the quit label.
			_dialogPopup.Show(Language.Get("QUIT_TITLE", "localization"), Language.Get("QUIT_DESCRIPTION", "localization"), false, Language.Get("QUIT_BTN_STAY", "localization"), Language.Get("QUIT_BTN", "localization"), true);
		}
	}

	[Ninject.Inject]
	public UnityClient.Store.Purchasers.UserNamePurchaser UserNamePurchaser { get; set; }


	[Ninject.Inject]
	public UserInfoContext UserInfo { get; set; }

    [Ninject.Inject]
    public QuaneRel.Socials.FacebookService FacebookService { get; set; }

	/// <summary>
	/// Casts the client's DbEntity to PublishedInfo before handing it to UserInfo. An entity of
	/// another type throws InvalidCastException here.
	/// </summary>
	private void SetUserData()
	{
		// Called from InitScreens, from each change to a visible main menu, and after a successful
		// user registration, so UserInfo follows the latest entity each time.
		UserInfo.SetUser((QuaneRel.Db.Model.Entities.User.PublishedInfo)_networkManager.Client.User.DbEntity);
	}

	/// <summary>
	/// Returns true only when it opened the naming popup, letting the caller hold back its own
	/// flow. A null or empty nickname counts as missing; a nickname made only of spaces does not.
	/// </summary>
	public bool TryShowUserNamePopup()
	{
		if (string.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname))
		{
			// The popup is initialised with false before it is shown; each call repeats both
			// steps.
			UserNamePurchaserPopup.Initialize(false);
			UserNamePurchaserPopup.ShowPopup();
			return true;
		}

		return false;
	}

	public void Battle()
	{
	}

	/// <summary>
	/// Fills the stat panel with the user's own profile before the window opens, so the first frame
	/// shows current data.
	/// </summary>
	public void OpenProfile()
	{
        StatPanel.ShowUserProfile();
        WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.StatPanel);
    }

	/// <summary>
	/// Configures the hero picker only when it is not yet initialised, which covers a tap before
	/// the 500 ms InitScreens timer has fired.
	/// </summary>
	public void OpenHeroes()
	{
		// Braceless if: only Configure is conditional; the window is shown and the message posted
		// in both cases.
		if (!HeroesPickScreen.Initialized)
            HeroesPickScreen.Configure();

		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Heroes);
		UnityClient.Messaging.MessageBus.Global.Post(this, new HeroesButtonTapMessage());
	}

	/// <summary>
	/// Refreshes the talents on every open, unlike OpenTiers, which reconfigures the whole screen.
	/// </summary>
	public void OpenTalents()
	{
        Talents.UpdateTalents();
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Talents);
		UnityClient.Messaging.MessageBus.Global.Post(this, new TalentsButtonTapMessage());
	}

	/// <summary>
	/// Reconfigures the tier screen on each open, then shows the Tiers window.
	/// </summary>
	public void OpenTiers()
	{
		Tiers.Configure();
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Tiers);
	}

	public void OpenSettings()
	{
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Settings);
	}

	public void OpenTop100()
	{
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.TopScreen);
	}

	public void OpenChest()
	{
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Chest);
	}

	public void OpenBlackList()
	{
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.BlackList);
	}

	public void OpenSearch()
	{
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Search);
	}

	/// <summary>
	/// Runs the same steps as OpenTiers, so both entry points reach the same Tiers window.
	/// </summary>
	public void OpenTierMap()
	{
		Tiers.Configure();
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Tiers);
	}

	/// <summary>
	/// Opens the social window at once when already logged in to Facebook. Otherwise it starts a
	/// login and opens the window from the login callback.
	/// </summary>
	public void OpenChat()
	{
		// Reads the injected FacebookService, while the login and its callbacks go through the
		// separate injected FacebookHandler.
		if (this.FacebookService.IsLoggedIn)
		{
			WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Social);
		}
		else
		{
			// Each call on the logged-out path adds the handlers again, so repeated taps before
			// the login completes attach more than one copy.
			this.FacebookHandler.OnBonusAfterLogin+= OpenChatAfterFBLogin;
			this.FacebookHandler.OnLoginCancelled += facebookHandler_onLoginCancelled;
			this.FacebookHandler.Login(true, false);
		}
	}

	/// <summary>
	/// After a cancelled login, drops the pending open-chat callback so a later successful login
	/// does not open the chat by surprise.
	/// </summary>
	void facebookHandler_onLoginCancelled()
	{
		this.FacebookHandler.OnBonusAfterLogin -= OpenChatAfterFBLogin;
	}

	/// <summary>
	/// A one-shot handler: it removes itself first, then opens the social window. The bonus flag is
	/// ignored.
	/// </summary>
	void OpenChatAfterFBLogin(bool bonus)
	{
		this.FacebookHandler.OnBonusAfterLogin -= OpenChatAfterFBLogin;
		WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Social);
	}

	/// <summary>
	/// Fires the "footer.in" trigger on the bound Animator directly. A null Animator would throw
	/// NullReferenceException here.
	/// </summary>
	public void ShowFooter()
	{
		Animator.SetTrigger("footer.in");
	}

	/// <summary>
	/// Hides the footer by setting the bound FooterAnimation string instead of firing an Animator
	/// trigger, so the UI binding plays the "menu.footer.out" animation.
	/// </summary>
	public void HideFooter()
	{
		FooterAnimation = "menu.footer.out";
	}

	/// <summary>
	/// Despite the name, it only calls ShowFooter; no header state is touched.
	/// </summary>
	public void ShowFooterAndHeader()
	{
		ShowFooter();
	}

	/// <summary>
	/// Only calls HideFooter; the header is not changed.
	/// </summary>
	public void HideFooterAndHeader()
	{
		HideFooter();
	}

	/// <summary>
	/// Mirrors one window's visibility into its registered property and switches the camera blur to
	/// match that same window.
	/// </summary>
	private void WindowsHandler_OnWindowUpdated(UnityClient.UI.Window window)
	{
		// Indexing a Dictionary throws KeyNotFoundException for a window type with no registered
		// property.
		var property = _properties[window.Type];
		// Writes only on a real change, so equal values cause no set and no change notification;
		// the second argument to SetValue is passed as false.
		if (property.GetValue() != window.Visible)
			property.SetValue(window.Visible, false);

		// BlurCameraEffect is set from outside and may be unset; in that case blur is skipped and
		// the visibility sync above still happens.
		if (BlurCameraEffect != null)
		{
			// Blur is on only when the updated window both asks for blur and is visible. For
			// example, hiding a blurring window turns blur off, because Visible is false.
			BlurCameraEffect.enabled = window.BlurEffectActive && window.Visible;
		}
	}

	#region EZReminders
	/// <summary>
	/// Three subscriptions, each tied to _disposables. The reminder's current values reach the
	/// badge properties as soon as each stream emits.
	/// </summary>
	private void SubscribeReminders()
	{
		_badgeReminder.OtherHeroHasNewUnlockedTalent
			.Subscribe(OnOtherHeroHasUnlockedTalentValueChanged).AddTo(_disposables);

		_badgeReminder.CurrentHeroHasNewUnlockedTalent
			.Subscribe(OnCurrentHeroHasNewUnlockedTalent).AddTo(_disposables);

		_badgeReminder.ReadyToUpgradeCardCounter
			.Subscribe(OnReadyToUpgradeCardCounterValueChanged).AddTo(_disposables);
	}

	/// <summary>
	/// Clear disposes every item in the composite, including any timers from InitScreens that have
	/// not fired, not only the reminder subscriptions.
	/// </summary>
	private void UnsubscribeReminders()
	{
		_disposables.Clear();
	}

	/// <summary>
	/// Copies the other-heroes flag straight into the Heroes badge visibility.
	/// </summary>
	private void OnOtherHeroHasUnlockedTalentValueChanged(bool value)
	{
		BadgeHeroesUnlockVisability = value;
	}

	private void OnCurrentHeroHasNewUnlockedTalent(bool value)
	{
		BadgeUnlockVisability = value;
	}

	/// <summary>
	/// Converts the count to text for the label and derives visibility from it. For example, 3
	/// gives "3" and a visible badge, 0 gives "0" and a hidden badge, and a negative count also
	/// hides it.
	/// </summary>
	private void OnReadyToUpgradeCardCounterValueChanged(int value)
	{
		ReadyToUpgradeCardCounter = value.ToString();

		BadgeCounterVisability = value > 0;
	}

	#endregion

	/// <summary>
	/// Stops the per-frame update and the timers first, so no update or delayed configure runs
	/// while the event handlers are being removed.
	/// </summary>
	public void Dispose()
	{
		_updateDisposable.Dispose();
		_disposables.Dispose();

		// Uses the injected WindowsHandler, UserNamePurchaser and FacebookHandler, so Dispose
		// needs them still set. Removing a handler that was never added does nothing.
		WindowsHandler.OnWindowUpdated -= WindowsHandler_OnWindowUpdated;
		UserNamePurchaser.OnUserRegisterSuccessfull -= SetUserData;
		MainVisibleProperty.OnChange -= OnMenuVisibleChange;

		// Only the cancel handler is removed here; OpenChatAfterFBLogin removes itself when it
		// runs.
		this.FacebookHandler.OnLoginCancelled -= facebookHandler_onLoginCancelled;
		HeroesPickScreen.OnHeroChosen -= OnNewHeroChosen;

		// Runs after _disposables.Dispose, so Clear acts on an already-disposed composite.
		UnsubscribeReminders();
	}

	/// <summary>
	/// Set by property injection; Initialize, InitScreens, the Open methods, ArmoryBtnPressed and
	/// Dispose all call it, so it must be set before any of them.
	/// </summary>
	[Ninject.Inject]
    public UnityClient.UI.IWindowsHandler WindowsHandler { get; set; }
    
    [Ninject.Inject]
    public FacebookHandler FacebookHandler { get; set; }
    
    /// <summary>
    /// Like most properties below, the value lives in a VariableContext, so EZData bindings can
    /// reach the popup through the public ...EzVariableContext field while code uses the plain
    /// getter and setter.
    /// </summary>
    [Ninject.Inject]
    public QuaneRel.Context.Common.DisconnectSuspectingStopwatchPopup DisconnectSuspectingStopwatchPopup
    {
    	get
    	{
    		return DisconnectSuspectingStopwatchPopupEzVariableContext.Value;
    	}
    	set
    	{
            DisconnectSuspectingStopwatchPopupEzVariableContext.Value = value;
    	}
    }
    /// <summary>
    /// Created with null; the getter returns null until injection assigns a popup.
    /// </summary>
    public readonly VariableContext<QuaneRel.Context.Common.DisconnectSuspectingStopwatchPopup> DisconnectSuspectingStopwatchPopupEzVariableContext = new VariableContext<QuaneRel.Context.Common.DisconnectSuspectingStopwatchPopup>(null);
    
    [Ninject.Inject]
    public QuaneRel.Context.Common.ConnectionLostContext ConnectionLost
    {
    	get
    	{
    		return ConnectionLostEzVariableContext.Value;
    	}
    	set
    	{
            ConnectionLostEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<QuaneRel.Context.Common.ConnectionLostContext> ConnectionLostEzVariableContext = new VariableContext<QuaneRel.Context.Common.ConnectionLostContext>(null);
    
    [Ninject.Inject]
    public RateAppContext RateApp
    {
    	get
    	{
    		return RateAppEzVariableContext.Value;
    	}
    	set
    	{
            RateAppEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<RateAppContext> RateAppEzVariableContext = new VariableContext<RateAppContext>(null);
    
    [Ninject.Inject]
    public ExtraBlockContext ExtraBlock
    {
    	get
    	{
    		return ExtraBlockEzVariableContext.Value;
    	}
    	set
    	{
            ExtraBlockEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<ExtraBlockContext> ExtraBlockEzVariableContext = new VariableContext<ExtraBlockContext>(null);
    
    [Ninject.Inject]
    public IapProcessPopup IapProcessPopup
    {
    	get
    	{
    		return IapProcessPopupEzVariableContext.Value;
    	}
    	set
    	{
            IapProcessPopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<IapProcessPopup> IapProcessPopupEzVariableContext = new VariableContext<IapProcessPopup>(null);
    
    /// <summary>
    /// Setting this registers the social bar's visibility under WindowType.Social, which the
    /// window-update handler needs for social windows.
    /// </summary>
    [Ninject.Inject]
    public SocialBarContext SocialBarContext
    {
    	get
    	{
    		return SocialBarContextEzVariableContext.Value;
    	}
    	set
    	{
            SocialBarContextEzVariableContext.Value = value;
            // Reads the value back through the getter just assigned. Assigning a second time
            // throws, because Dictionary.Add rejects a duplicate key.
            _properties.Add(UnityClient.UI.WindowType.Social, this.SocialBarContext.VisibleProperty);
    	}
    }
    public readonly VariableContext<SocialBarContext> SocialBarContextEzVariableContext = new VariableContext<SocialBarContext>(null);
    
    [Ninject.Inject]
    public AbuseReportContext AbuseReports
    {
    	get
    	{
    		return AbuseReportsEzVariableContext.Value;
    	}
    	set
    	{
            AbuseReportsEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<AbuseReportContext> AbuseReportsEzVariableContext = new VariableContext<AbuseReportContext>(null);
    
    [Ninject.Inject]
    public CycleCountyLanguagePopup CycleCountyLanguagePopup
    {
    	get
    	{
    		return CountryLanguagePopupEzVariableContext.Value;
    	}
    	set
    	{
            CountryLanguagePopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<CycleCountyLanguagePopup> CountryLanguagePopupEzVariableContext = new VariableContext<CycleCountyLanguagePopup>(null);
    
    [Ninject.Inject]
    public UserNamePurchaserPopup UserNamePurchaserPopup
    {
    	get
    	{
    		return UserNamePurchaserPopupEzVariableContext.Value;
    	}
    	set
    	{
            UserNamePurchaserPopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<UserNamePurchaserPopup> UserNamePurchaserPopupEzVariableContext = new VariableContext<UserNamePurchaserPopup>(null);
    
    [Ninject.Inject]
    public ChatContext Chat
    {
    	get
    	{
    		return ChatEzVariableContext.Value;
    	}
    	set
    	{
            ChatEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<ChatContext> ChatEzVariableContext = new VariableContext<ChatContext>(null);
    
    /// <summary>
    /// Carries no Inject attribute, unlike most of its neighbours, so it stays null until other
    /// code assigns it.
    /// </summary>
    public CollectedPopup CollectedPopup
    {
    	get
    	{
    		return CollectedPopupEzVariableContext.Value;
    	}
    	set
    	{
            CollectedPopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<CollectedPopup> CollectedPopupEzVariableContext = new VariableContext<CollectedPopup>(null);
    /// <summary>
    /// Plain EZData properties follow from here: a private readonly Property as storage, a public
    /// getter for binding, and a typed wrapper that calls GetValue and SetValue.
    /// </summary>
    private readonly EZData.Property<string> _privateInfoFieldProperty = new EZData.Property<string>();
    public EZData.Property<string> InfoFieldProperty { get { return _privateInfoFieldProperty; } }
    public string InfoField
    {
        get
        {
            return InfoFieldProperty.GetValue();
        }

        set
        {
            InfoFieldProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Raised by NextOrBattlePressed. The handlers are held by this context, so code that
    /// subscribes must unsubscribe to avoid keeping listeners alive.
    /// </summary>
    public event System.Action NextOrBattlePressedEvent;
    private readonly EZData.Property<bool> _privateNextOrBattleCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> NextOrBattleCoverVisibleProperty { get { return _privateNextOrBattleCoverVisibleProperty; } }
    public bool NextOrBattleCoverVisible
    {
        get
        {
            return NextOrBattleCoverVisibleProperty.GetValue();
        }

        set
        {
            NextOrBattleCoverVisibleProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Raised by WarriorBtnPressed, not by a method named after the hero.
    /// </summary>
    public event System.Action HeroPressedEvent;
    private readonly EZData.Property<bool> _privateJustHeroCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> JustHeroCoverVisibleProperty { get { return _privateJustHeroCoverVisibleProperty; } }
    public bool JustHeroCoverVisible
    {
        get
        {
            return JustHeroCoverVisibleProperty.GetValue();
        }

        set
        {
            JustHeroCoverVisibleProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Raised by ArmoryBtnPressed just before the Armory window is shown.
    /// </summary>
    public event System.Action ArmoryPressedEvent;
    private readonly EZData.Property<bool> _privateAbilitiesCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> AbilitiesCoverVisibleProperty { get { return _privateAbilitiesCoverVisibleProperty; } }
    public bool AbilitiesCoverVisible
    {
        get
        {
            return AbilitiesCoverVisibleProperty.GetValue();
        }

        set
        {
            AbilitiesCoverVisibleProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Raised by AbilityBtnPressed; it is declared next to the ArmorCover properties.
    /// </summary>
    public event System.Action AbilityPressedEvent;
    private readonly EZData.Property<bool> _privateArmorCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> ArmorCoverVisibleProperty { get { return _privateArmorCoverVisibleProperty; } }
    public bool ArmorCoverVisible
    {
        get
        {
            return ArmorCoverVisibleProperty.GetValue();
        }

        set
        {
            ArmorCoverVisibleProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateJustBackBtnCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> JustBackBtnCoverVisibleProperty { get { return _privateJustBackBtnCoverVisibleProperty; } }
    public bool JustBackBtnCoverVisible
    {
        get
        {
            return JustBackBtnCoverVisibleProperty.GetValue();
        }

        set
        {
            JustBackBtnCoverVisibleProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateJustLaunchBattleBtnCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> JustLaunchBattleBtnCoverVisibleProperty { get { return _privateJustLaunchBattleBtnCoverVisibleProperty; } }
    public bool JustLaunchBattleBtnCoverVisible
    {
        get
        {
            return JustLaunchBattleBtnCoverVisibleProperty.GetValue();
        }

        set
        {
            JustLaunchBattleBtnCoverVisibleProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateAbilitiesBuyCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> AbilitiesBuyCoverVisibleProperty { get { return _privateAbilitiesBuyCoverVisibleProperty; } }
    public bool AbilitiesBuyCoverVisible
    {
        get
        {
            return AbilitiesBuyCoverVisibleProperty.GetValue();
        }

        set
        {
            AbilitiesBuyCoverVisibleProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateArmorBuyCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> ArmorBuyCoverVisibleProperty { get { return _privateArmorBuyCoverVisibleProperty; } }
    public bool ArmorBuyCoverVisible
    {
        get
        {
            return ArmorBuyCoverVisibleProperty.GetValue();
        }

        set
        {
            ArmorBuyCoverVisibleProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateArmorDeliverCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> ArmorDeliverCoverVisibleProperty { get { return _privateArmorDeliverCoverVisibleProperty; } }
    public bool ArmorDeliverCoverVisible
    {
        get
        {
            return ArmorDeliverCoverVisibleProperty.GetValue();
        }

        set
        {
            ArmorDeliverCoverVisibleProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateArmorFitCoverVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> ArmorFitCoverVisibleProperty { get { return _privateArmorFitCoverVisibleProperty; } }
    public bool ArmorFitCoverVisible
    {
        get
        {
            return ArmorFitCoverVisibleProperty.GetValue();
        }

        set
        {
            ArmorFitCoverVisibleProperty.SetValue(value);
        }
    }
    /// <summary>
    /// Each press method checks for null before invoking, so a press with no subscriber does
    /// nothing.
    /// </summary>
    public void NextOrBattlePressed()
    {
        if (NextOrBattlePressedEvent != null)
        {
            NextOrBattlePressedEvent();
        }
    }
    public void WarriorBtnPressed()
    {
        if (HeroPressedEvent != null)
        {
            HeroPressedEvent();
        }
    }
    /// <summary>
    /// The only press method that also opens a window. Subscribers run before the window opens, so
    /// they see the earlier window state.
    /// </summary>
    public void ArmoryBtnPressed()
    {
        if (ArmoryPressedEvent != null)
        {
            ArmoryPressedEvent();
        }
        // Shows WindowType.Armory, whose visibility property is registered by the HeroesScreen
        // setter.
        WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.Armory);
    }
    public void AbilityBtnPressed()
    {
        if (AbilityPressedEvent != null)
        {
            AbilityPressedEvent();
        }
    }
    /// <summary>
    /// The property is named FBLiked while its wrapper is FbLiked; bindings use the exact spelling.
    /// </summary>
    private readonly EZData.Property<bool> _privateFBLikedProperty = new EZData.Property<bool>();
    public EZData.Property<bool> FBLikedProperty { get { return _privateFBLikedProperty; } }
    public bool FbLiked
    {
        get
        {
            return FBLikedProperty.GetValue();
        }

        set
        {
            FBLikedProperty.SetValue(value);
        }
    }
    
    /// <summary>
    /// Also read by OpenHeroes, InitScreens and OnNewHeroChosen through its OnHeroChosen event,
    /// HeroIdSelected and Initialized.
    /// </summary>
    [Ninject.Inject]
    public QuaneRel.UI.Menu.Heroes.HeroesPickContext HeroesPickScreen
    {
    	get
    	{
    		return HeroesPickScreenEzVariableContext.Value;
    	}
    	set
    	{
            HeroesPickScreenEzVariableContext.Value = value;
            // Registers the picker's visibility under Heroes; a second assignment throws on the
            // duplicate key.
            _properties.Add(UnityClient.UI.WindowType.Heroes, HeroesPickScreen.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.UI.Menu.Heroes.HeroesPickContext> HeroesPickScreenEzVariableContext = new VariableContext<QuaneRel.UI.Menu.Heroes.HeroesPickContext>(null);
    
    [Ninject.Inject]
    public QuaneRel.Store.StoreScreen IapStore
    {
    	get
    	{
    		return IapStoreEzVariableContext.Value;
    	}
    	set
    	{
            IapStoreEzVariableContext.Value = value;
            // The in-app store registers under WindowType.Store, though no Open method in this
            // class shows it.
            _properties.Add(UnityClient.UI.WindowType.Store, IapStore.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.Store.StoreScreen> IapStoreEzVariableContext = new VariableContext<QuaneRel.Store.StoreScreen>(null);
    
    [Ninject.Inject]
    public QuaneRel.Context.UserCurrencyContext UserCurrency
    {
    	get
    	{
    		return UserCurrencyContext.Value;
    	}
    	set
    	{
            UserCurrencyContext.Value = value;
    	}
    }
    public readonly VariableContext<QuaneRel.Context.UserCurrencyContext> UserCurrencyContext = new VariableContext<QuaneRel.Context.UserCurrencyContext>(null);
    
    /// <summary>
    /// The getter and setter use ProfileEzVariableContext, not a field named after StatPanel, so
    /// bindings reach it under that name.
    /// </summary>
    [Ninject.Inject]
    public StatContext StatPanel
    {
    	get
    	{
    		return ProfileEzVariableContext.Value;
    	}
    	set
    	{
            ProfileEzVariableContext.Value = value;
            _properties.Add(UnityClient.UI.WindowType.StatPanel, StatPanel.VisibleProperty);
    	}
    }
    public readonly VariableContext<StatContext> ProfileEzVariableContext = new VariableContext<StatContext>(null);
    
    /// <summary>
    /// A plain auto-property with no VariableContext behind it and no window registration, unlike
    /// the screens around it.
    /// </summary>
    [Ninject.Inject]
    public QuaneRel.UI.Menu.Friends.FriendsBoardContext FriendsBoard
    {
    	get;
    	set;
    }
    
    [Ninject.Inject]
    public BlackListContext BlackList
    {
    	get
    	{
    		return BlackListEzVariableContext.Value;
    	}
    	set
    	{
            BlackListEzVariableContext.Value = value;
            _properties.Add(UnityClient.UI.WindowType.BlackList, BlackList.VisibleProperty);
    	}
    }
    public readonly VariableContext<BlackListContext> BlackListEzVariableContext = new VariableContext<BlackListContext>(null);
    
    [Ninject.Inject]
    public QuaneRel.Contexts.UserProfile.Search.SearchContext Search
    {
    	get
    	{
    		return SearchEzVariableContext.Value;
    	}
    	set
    	{
            SearchEzVariableContext.Value = value;
            _properties.Add(UnityClient.UI.WindowType.Search, Search.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.Contexts.UserProfile.Search.SearchContext> SearchEzVariableContext = new VariableContext<QuaneRel.Contexts.UserProfile.Search.SearchContext>(null);
    
    [Ninject.Inject]
    public QuaneRel.UI.Menu.Leagues.LeagueContext League
    {
    	get
    	{
    		return LeagueEzVariableContext.Value;
    	}
    	set
    	{
            LeagueEzVariableContext.Value = value;
            // Registers ActiveProperty rather than VisibleProperty, as TopScreen and OptionsPanel
            // also do.
            _properties.Add(UnityClient.UI.WindowType.League, League.ActiveProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.UI.Menu.Leagues.LeagueContext> LeagueEzVariableContext = new VariableContext<QuaneRel.UI.Menu.Leagues.LeagueContext>(null);
    
    /// <summary>
    /// Set after the log-in: its preset list reads the player's guild when made.
    /// </summary>
    public QuaneRel.Context.Menu.Orden.BadgeCustomizer.BadgeScreenContext BadgeScreen
    {
    	get
    	{
    		return BadgeScreenEzVariableContext.Value;
    	}
    	set
    	{
            BadgeScreenEzVariableContext.Value = value;
            // Registers under CreateEmblem. There is no Inject attribute, so this runs only when
            // other code assigns the screen.
            _properties.Add(UnityClient.UI.WindowType.CreateEmblem, BadgeScreen.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.Context.Menu.Orden.BadgeCustomizer.BadgeScreenContext> BadgeScreenEzVariableContext = new VariableContext<QuaneRel.Context.Menu.Orden.BadgeCustomizer.BadgeScreenContext>(null);
    
    [Ninject.Inject]
    public QuaneRel.UI.Menu.Heroes.HeroesScreenContext HeroesScreen
    {
    	get
    	{
    		return HeroesScreenEzVariableContext.Value;
    	}
    	set
    	{
            HeroesScreenEzVariableContext.Value = value;
            // The heroes screen registers under WindowType.Armory, tying it to ArmoryBtnPressed.
            _properties.Add(UnityClient.UI.WindowType.Armory, HeroesScreen.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.UI.Menu.Heroes.HeroesScreenContext> HeroesScreenEzVariableContext = new VariableContext<QuaneRel.UI.Menu.Heroes.HeroesScreenContext>(null);
    
    [Ninject.Inject]
    public FriendRequestPopup FriendRequestPopup
    {
    	get
    	{
    		return FriendRequestPopupEzVariableContext.Value;
    	}
    	set
    	{
            FriendRequestPopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<FriendRequestPopup> FriendRequestPopupEzVariableContext = new VariableContext<FriendRequestPopup>(null);
    
    [Ninject.Inject]
    public QuaneRel.Chests.ChestScreen ChestScreen
    {
    	get
    	{
    		return ChestScreenEzVariableContext.Value;
    	}
    	set
    	{
            ChestScreenEzVariableContext.Value = value;
            _properties.Add(UnityClient.UI.WindowType.Chest, ChestScreen.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.Chests.ChestScreen> ChestScreenEzVariableContext = new VariableContext<QuaneRel.Chests.ChestScreen>(null);
    
    [Ninject.Inject]
    public QuaneRel.Contexts.TopScreen.TopScreenContext TopScreen
    {
    	get
    	{
    		return TopScreenEzVariableContext.Value;
    	}
    	set
    	{
            TopScreenEzVariableContext.Value = value;
            // Gives the top screen a reference back to this context before its ActiveProperty is
            // registered.
            TopScreen.Menu = this;
            _properties.Add(UnityClient.UI.WindowType.TopScreen, TopScreen.ActiveProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.Contexts.TopScreen.TopScreenContext> TopScreenEzVariableContext = new VariableContext<QuaneRel.Contexts.TopScreen.TopScreenContext>(null);
    
    [Ninject.Inject]
    public QuaneRel.Talents.TalentScreen Talents
    {
    	get
    	{
    		return TalentsEzVariableContext.Value;
    	}
    	set
    	{
            TalentsEzVariableContext.Value = value;
            _properties.Add(UnityClient.UI.WindowType.Talents, Talents.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.Talents.TalentScreen> TalentsEzVariableContext = new VariableContext<QuaneRel.Talents.TalentScreen>(null);
    
    [Ninject.Inject]
    public QuaneRel.UI.Menu.Tiers.TierScreen Tiers
    {
    	get
    	{
    		return TiersEzVariableContext.Value;
    	}
    	set
    	{
            TiersEzVariableContext.Value = value;
            _properties.Add(UnityClient.UI.WindowType.Tiers, Tiers.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.UI.Menu.Tiers.TierScreen> TiersEzVariableContext = new VariableContext<QuaneRel.UI.Menu.Tiers.TierScreen>(null);
    
    [Ninject.Inject]
    public Options.OptionsContext OptionsPanel
    {
    	get
    	{
    		return OptionsPanelEzVariableContext.Value;
    	}
    	set
    	{
            OptionsPanelEzVariableContext.Value = value;
            // The options panel registers under WindowType.Settings, which OpenSettings shows.
            _properties.Add(UnityClient.UI.WindowType.Settings, OptionsPanel.ActiveProperty);
    	}
    }
    public readonly VariableContext<Options.OptionsContext> OptionsPanelEzVariableContext = new VariableContext<Options.OptionsContext>(null);
    
    [Ninject.Inject]
    public BattleInviteScreen BattleInviteScreen
    {
    	get
    	{
    		return BattleInviteScreenEzVariableContext.Value;
    	}
    	set
    	{
            BattleInviteScreenEzVariableContext.Value = value;
            _properties.Add(UnityClient.UI.WindowType.BattleInvites, this.BattleInviteScreen.VisibleProperty);
    	}
    }
    public readonly VariableContext<BattleInviteScreen> BattleInviteScreenEzVariableContext = new VariableContext<BattleInviteScreen>(null);
    
    /// <summary>
    /// This and the two TipInteractableElement properties below have no Inject attribute and no
    /// registration; they stay null until assigned elsewhere.
    /// </summary>
    public TooltipPopup TooltipPopup
    {
    	get
    	{
    		return TooltipPopupEzVariableContext.Value;
    	}
    	set
    	{
            TooltipPopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<TooltipPopup> TooltipPopupEzVariableContext = new VariableContext<TooltipPopup>(null);
    
    public TipInteractableElement InteractableFightButton
    {
    	get
    	{
    		return InteractableFightButtonEzVariableContext.Value;
    	}
    	set
    	{
            InteractableFightButtonEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<TipInteractableElement> InteractableFightButtonEzVariableContext = new VariableContext<TipInteractableElement>(null);
    
    public TipInteractableElement InteractableArmoryButton
    {
    	get
    	{
    		return InteractableArmoryButtonEzVariableContext.Value;
    	}
    	set
    	{
            InteractableArmoryButtonEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<TipInteractableElement> InteractableArmoryButtonEzVariableContext = new VariableContext<TipInteractableElement>(null);
    
    [Ninject.Inject]
    public Contexts.MenuContext.Popups.FrictionlessPurchases.FrictionlessPopupContext FrictionlessPopupContext
    {
    	get
    	{
    		return FrictionlessPopupContextEzVariableContext.Value;
    	}
    	set
    	{
            FrictionlessPopupContextEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<Contexts.MenuContext.Popups.FrictionlessPurchases.FrictionlessPopupContext> FrictionlessPopupContextEzVariableContext = new VariableContext<Contexts.MenuContext.Popups.FrictionlessPurchases.FrictionlessPopupContext>(null);
    
    [Ninject.Inject]
    public TeamNotificationPopup TeamNotificationPopup
    {
    	get
    	{
    		return TeamNotificationPopupEzVariableContext.Value;
    	}
    	set
    	{
            TeamNotificationPopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<TeamNotificationPopup> TeamNotificationPopupEzVariableContext = new VariableContext<TeamNotificationPopup>(null);
    
    [Ninject.Inject]
    public QuaneRel.Lobby.LobbyContext Lobby
    {
    	get
    	{
    		return LobbyEzVariableContext.Value;
    	}
    	set
    	{
            LobbyEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<QuaneRel.Lobby.LobbyContext> LobbyEzVariableContext = new VariableContext<QuaneRel.Lobby.LobbyContext>(null);
    
    [Ninject.Inject]
    public QuaneRel.Matching.MatchingScreenContext MatchingScreen
    {
    	get
    	{
    		return MatchingScreenEzVariableContext.Value;
    	}
    	set
    	{
            MatchingScreenEzVariableContext.Value = value;
            // Registers the matching screen's visibility under WindowType.MatchingScreen.
            _properties.Add(UnityClient.UI.WindowType.MatchingScreen, MatchingScreen.VisibleProperty);
    	}
    }
    public readonly VariableContext<QuaneRel.Matching.MatchingScreenContext> MatchingScreenEzVariableContext = new VariableContext<QuaneRel.Matching.MatchingScreenContext>(null);
    
    [Ninject.Inject]
    public QuaneRel.Lobby.JoinBattleRequestPopup JoinBattleRequestPopup
    {
    	get
    	{
    		return JoinBattleRequestPopupEzVariableContext.Value;
    	}
    	set
    	{
            JoinBattleRequestPopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<QuaneRel.Lobby.JoinBattleRequestPopup> JoinBattleRequestPopupEzVariableContext = new VariableContext<QuaneRel.Lobby.JoinBattleRequestPopup>(null);
    /// <summary>
    /// The only property here created with an explicit initial value: touch starts enabled, while
    /// the other bool properties start false.
    /// </summary>
    private readonly EZData.Property<bool> _privateTouchEnabledProperty = new EZData.Property<bool>(true);
    public EZData.Property<bool> TouchEnabledProperty { get { return _privateTouchEnabledProperty; } }
    public bool TouchEnabled
    {
        get
        {
            return TouchEnabledProperty.GetValue();
        }

        set
        {
            TouchEnabledProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateMainVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> MainVisibleProperty { get { return _privateMainVisibleProperty; } }
    /// <summary>
    /// Returns the same instance as MainVisibleProperty, so a binding through either name, and the
    /// IVisibleProperty member, sees one shared value and one OnChange.
    /// </summary>
    public EZData.Property<bool> VisibleProperty { get { return _privateMainVisibleProperty; } }
    public bool MainVisible
    {
        get
        {
            return MainVisibleProperty.GetValue();
        }

        set
        {
            MainVisibleProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<UnityEngine.Animator> _privateAnimatorProperty = new EZData.Property<UnityEngine.Animator>();
    public EZData.Property<UnityEngine.Animator> AnimatorProperty { get { return _privateAnimatorProperty; } }
    public UnityEngine.Animator Animator
    {
        get
        {
            return AnimatorProperty.GetValue();
        }

        set
        {
            AnimatorProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<UnityEngine.Animator> _privateHeroesButtonAnimatorProperty = new EZData.Property<UnityEngine.Animator>();
    public EZData.Property<UnityEngine.Animator> HeroesButtonAnimatorProperty { get { return _privateHeroesButtonAnimatorProperty; } }
    public UnityEngine.Animator HeroesButtonAnimator
    {
        get
        {
            return HeroesButtonAnimatorProperty.GetValue();
        }

        set
        {
            HeroesButtonAnimatorProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<UnityEngine.Animator> _privateBattleButtonAnimatorProperty = new EZData.Property<UnityEngine.Animator>();
    public EZData.Property<UnityEngine.Animator> BattleButtonAnimatorProperty { get { return _privateBattleButtonAnimatorProperty; } }
    public UnityEngine.Animator BattleButtonAnimator
    {
        get
        {
            return BattleButtonAnimatorProperty.GetValue();
        }

        set
        {
            BattleButtonAnimatorProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateBattleButtonVfxEnabledProperty = new EZData.Property<bool>();
    public EZData.Property<bool> BattleButtonVfxEnabledProperty { get { return _privateBattleButtonVfxEnabledProperty; } }
    public bool BattleButtonVfxEnabled
    {
        get
        {
            return BattleButtonVfxEnabledProperty.GetValue();
        }

        set
        {
            BattleButtonVfxEnabledProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateHeroesButtonVfxEnabledProperty = new EZData.Property<bool>();
    public EZData.Property<bool> HeroesButtonVfxEnabledProperty { get { return _privateHeroesButtonVfxEnabledProperty; } }
    public bool HeroesButtonVfxEnabled
    {
        get
        {
            return HeroesButtonVfxEnabledProperty.GetValue();
        }

        set
        {
            HeroesButtonVfxEnabledProperty.SetValue(value);
        }
    }
    /// <summary>
    /// Set once in Initialize as the inverse of the stored UnderAge setting.
    /// </summary>
    private readonly EZData.Property<bool> _privateAdultProperty = new EZData.Property<bool>();
    public EZData.Property<bool> AdultProperty { get { return _privateAdultProperty; } }
    public bool Adult
    {
        get
        {
            return AdultProperty.GetValue();
        }

        set
        {
            AdultProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateFooterVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> FooterVisibleProperty { get { return _privateFooterVisibleProperty; } }
    public bool FooterVisible
    {
        get
        {
            return FooterVisibleProperty.GetValue();
        }

        set
        {
            FooterVisibleProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<string> _privateLeftAnimationProperty = new EZData.Property<string>();
    public EZData.Property<string> LeftAnimationProperty { get { return _privateLeftAnimationProperty; } }
    public string LeftAnimation
    {
        get
        {
            return LeftAnimationProperty.GetValue();
        }

        set
        {
            LeftAnimationProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<string> _privateRightAnimationProperty = new EZData.Property<string>();
    public EZData.Property<string> RightAnimationProperty { get { return _privateRightAnimationProperty; } }
    public string RightAnimation
    {
        get
        {
            return RightAnimationProperty.GetValue();
        }

        set
        {
            RightAnimationProperty.SetValue(value);
        }
    }
    /// <summary>
    /// Written by HideFooter with "menu.footer.out". ShowFooter never resets it, so after a show
    /// the old value stays in place.
    /// </summary>
    private readonly EZData.Property<string> _privateFooterAnimationProperty = new EZData.Property<string>();
    public EZData.Property<string> FooterAnimationProperty { get { return _privateFooterAnimationProperty; } }
    public string FooterAnimation
    {
        get
        {
            return FooterAnimationProperty.GetValue();
        }

        set
        {
            FooterAnimationProperty.SetValue(value);
        }
    }
    
    [Ninject.Inject]
    public PlayStylePopup PlayStylePopup
    {
    	get
    	{
    		return PlayStylePopupEzVariableContext.Value;
    	}
    	set
    	{
            PlayStylePopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<PlayStylePopup> PlayStylePopupEzVariableContext = new VariableContext<PlayStylePopup>(null);
    
    [Ninject.Inject]
    public TierInfoPopup TierInfoPopup
    {
    	get
    	{
    		return TierInfoPopupEzVariableContext.Value;
    	}
    	set
    	{
            TierInfoPopupEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<TierInfoPopup> TierInfoPopupEzVariableContext = new VariableContext<TierInfoPopup>(null);
    
    [Ninject.Inject]
    public TutorialContext TutorialContext
    {
    	get
    	{
    		return TutorialContextEzVariableContext.Value;
    	}
    	set
    	{
            TutorialContextEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<TutorialContext> TutorialContextEzVariableContext = new VariableContext<TutorialContext>(null);
    
    [Ninject.Inject]
    public Assets.Scripts.Contexts.MenuContext.Popup.PopupBlockerContext PopupBlocker
    {
    	get
    	{
    		return PopupBlockerEzVariableContext.Value;
    	}
    	set
    	{
            PopupBlockerEzVariableContext.Value = value;
    	}
    }
    public readonly VariableContext<Assets.Scripts.Contexts.MenuContext.Popup.PopupBlockerContext> PopupBlockerEzVariableContext = new VariableContext<Assets.Scripts.Contexts.MenuContext.Popup.PopupBlockerContext>(null);
    /// <summary>
    /// The three badge flags and the counter text below are written only from the reminder
    /// subscriptions made in the constructor.
    /// </summary>
    private readonly EZData.Property<bool> _privateBadgeCounterVisabilityProperty = new EZData.Property<bool>();
    public EZData.Property<bool> BadgeCounterVisabilityProperty { get { return _privateBadgeCounterVisabilityProperty; } }
    public bool BadgeCounterVisability
    {
        get
        {
            return BadgeCounterVisabilityProperty.GetValue();
        }

        set
        {
            BadgeCounterVisabilityProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateBadgeUnlockVisabilityProperty = new EZData.Property<bool>();
    public EZData.Property<bool> BadgeUnlockVisabilityProperty { get { return _privateBadgeUnlockVisabilityProperty; } }
    public bool BadgeUnlockVisability
    {
        get
        {
            return BadgeUnlockVisabilityProperty.GetValue();
        }

        set
        {
            BadgeUnlockVisabilityProperty.SetValue(value);
        }
    }
    private readonly EZData.Property<bool> _privateBadgeHeroesUnlockVisabilityProperty = new EZData.Property<bool>();
    public EZData.Property<bool> BadgeHeroesUnlockVisabilityProperty { get { return _privateBadgeHeroesUnlockVisabilityProperty; } }
    public bool BadgeHeroesUnlockVisability
    {
        get
        {
            return BadgeHeroesUnlockVisabilityProperty.GetValue();
        }

        set
        {
            BadgeHeroesUnlockVisabilityProperty.SetValue(value);
        }
    }
    /// <summary>
    /// Holds the upgrade count as text, set by OnReadyToUpgradeCardCounterValueChanged; it stays
    /// null until the stream first emits.
    /// </summary>
    private readonly EZData.Property<string> _privateReadyToUpgradeCardCounterProperty = new EZData.Property<string>();
    public EZData.Property<string> ReadyToUpgradeCardCounterProperty { get { return _privateReadyToUpgradeCardCounterProperty; } }
    public string ReadyToUpgradeCardCounter
    {
        get
        {
            return ReadyToUpgradeCardCounterProperty.GetValue();
        }

        set
        {
            ReadyToUpgradeCardCounterProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Has a private getter and a public setter: code outside can assign the blur effect but not
    /// read it, and WindowsHandler_OnWindowUpdated tests it for null on each update.
    /// </summary>
    public BlurEffect BlurCameraEffect { private get; set; }
}
