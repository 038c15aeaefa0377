/*
 * Binds the menu header to the user's account: nickname, guild name, coins, crystals, level
 * progress, country flag and VIP opacity are held in observable properties that bound UI reads.
 * Initialize seeds these values from the user entity and then keeps them current by polling the
 * entity every Update frame. While ManualStatUpdate is true, coin and crystal changes are not
 * copied. ShowCounters lowers the shown totals by reward amounts, reveals the moving counters and
 * hides them again after a frame timer. Dispose removes the guild handlers and the entity
 * subscriptions that Initialize set up, and cancels any pending counter timer.
 */
using System;
using EZData;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Socials;
using Ninject;
using SimpleLogger;
using Tutorial;
using Tutorial.Menu;
using UI;
using UI.Menu.Header;
using UniRx;
using UnityEngine;
using UnityClient;
using UnityClient.Common;
using UnityClient.Entities;
using UnityClient.Entities.UserInfo;
using UnityClient.Flush;
using UnityClient.UI;
using UnityEngine.UI;
using Transform = UnityEngine.Transform;

public class HeaderContext : Context, IInitializable, IFlushable, IDisposable
{
	/// <summary>
	/// Screen positions and one scale for the coin, crystal, user XP and character XP header
	/// elements. Each value sits in a Property so bindings get change notices.
	/// </summary>
	public class RewardInfoContainer
	{
		private readonly Property<Vector3> _privateCoinPositionProperty = new Property<Vector3>();

		private readonly Property<Vector3> _privateCoinCounterScaleProperty = new Property<Vector3>();

		private readonly Property<Vector3> _privateCrystalPositionProperty = new Property<Vector3>();

		private readonly Property<Vector3> _privateUserXpPositionProperty = new Property<Vector3>();

		private readonly Property<Vector3> _privateCharacterXpPositionProperty = new Property<Vector3>();

		public Property<Vector3> CoinPositionProperty
		{
			get
			{
				return _privateCoinPositionProperty;
			}
		}

		public Vector3 CoinPosition
		{
			get
			{
				return CoinPositionProperty.GetValue();
			}
			set
			{
				CoinPositionProperty.SetValue(value, false);
			}
		}

		public Property<Vector3> CoinCounterScaleProperty
		{
			get
			{
				return _privateCoinCounterScaleProperty;
			}
		}

		public Vector3 CoinCounterScale
		{
			get
			{
				return CoinCounterScaleProperty.GetValue();
			}
			set
			{
				CoinCounterScaleProperty.SetValue(value, false);
			}
		}

		public Property<Vector3> CrystalPositionProperty
		{
			get
			{
				return _privateCrystalPositionProperty;
			}
		}

		public Vector3 CrystalPosition
		{
			get
			{
				return CrystalPositionProperty.GetValue();
			}
			set
			{
				CrystalPositionProperty.SetValue(value, false);
			}
		}

		public Property<Vector3> UserXpPositionProperty
		{
			get
			{
				return _privateUserXpPositionProperty;
			}
		}

		public Vector3 UserXpPosition
		{
			get
			{
				return UserXpPositionProperty.GetValue();
			}
			set
			{
				UserXpPositionProperty.SetValue(value, false);
			}
		}

		public Property<Vector3> CharacterXpPositionProperty
		{
			get
			{
				return _privateCharacterXpPositionProperty;
			}
		}

		public Vector3 CharacterXpPosition
		{
			get
			{
				return CharacterXpPositionProperty.GetValue();
			}
			set
			{
				CharacterXpPositionProperty.SetValue(value, false);
			}
		}
	}

	private readonly INetworkManager _networkManager;

	private readonly GCManager _gcManager;

	/// <summary>
	/// Owns the per-frame entity watchers. It is cleared before resubscribing and again in Dispose.
	/// </summary>
	private readonly CompositeDisposable _clientDisposables = new CompositeDisposable();

	private readonly Property<bool> _privateUnderageProperty = new Property<bool>();

	private readonly Property<string> _privateNicknameProperty = new Property<string>();

	private readonly Property<string> _privateGuildNameProperty = new Property<string>();

	public readonly VariableContext<UserLevelContext> UserLevelEzVariableContext = new VariableContext<UserLevelContext>(null);

	public readonly VariableContext<UINamesContext> UINamesEzVariableContext = new VariableContext<UINamesContext>(null);

	public readonly VariableContext<PowerContext> PowerEzVariableContext = new VariableContext<PowerContext>(null);

	private readonly Property<Vector3> _privateHeaderPosProperty = new Property<Vector3>();

	private readonly Property<Vector3> _privateFooterPosProperty = new Property<Vector3>();

	private readonly Property<float> _privateSplashesPosProperty = new Property<float>();

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

	private readonly Property<bool> _privatePanelFlagProperty = new Property<bool>();

	private readonly Property<int> _privateCoinsProperty = new Property<int>();

	private readonly Property<int> _privateCrystalsProperty = new Property<int>();

	private readonly Property<string> _privateFlagProperty = new Property<string>();

	public readonly VariableContext<CharacterClassLevelContext> CharacterClassLevelEzVariableContext = new VariableContext<CharacterClassLevelContext>(null);

	private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();

	/// <summary>
	/// Unlike the other variable contexts, this one starts with its own container, so RewardInfo is
	/// non-null even before the injected setter replaces it.
	/// </summary>
	public readonly VariableContext<RewardInfoContainer> RewardInfoEzVariableContext = new VariableContext<RewardInfoContainer>(new RewardInfoContainer());

	private readonly Property<UnityEngine.Animator> _privateAnimatorProperty = new Property<UnityEngine.Animator>();

	private readonly Property<int> _privateVipRankProperty = new Property<int>();

	private readonly Property<float> _privateVipOpacityProperty = new Property<float>();

	private readonly Property<bool> _privateBackButtonVisibleProperty = new Property<bool>();

	private readonly Property<string> _privateAnimationProperty = new Property<string>();

	/// <summary>
	/// Touch input starts enabled.
	/// </summary>
	private readonly Property<bool> _privateTouchEnabledProperty = new Property<bool>(true);

	/// <summary>
	/// Starts as an empty disposable, so Dispose can call Dispose on it even when ShowCounters
	/// never ran.
	/// </summary>
	private IDisposable _countersDisposable = Disposable.Empty;

	public event Action OnShowScore;

	public HeaderContext(INetworkManager networkManager, GCManager gcManager)
	{
		_networkManager = networkManager;
		_gcManager = gcManager;
	}

	/// <summary>
	/// Reads the user entity straight from the network client, so the client's user must be loaded
	/// before this runs. Subscriptions are made first, then the current values are written
	/// directly.
	/// </summary>
	public void Initialize()
	{
		User dbEntity = _networkManager.Client.User.DbEntity;
		this.UserEntitySubscribe();
		this.SetNickname(dbEntity.Nickname);
		this.InitGuildName();
		this.UpdateVipRank();
		// The same handler serves both join and leave, because either one only needs the guild
		// label rebuilt. Dispose removes both.
		_networkManager.Client.MasterService.GuildService.OnEnteredGuild += OnEnteredOrLeavedGuild;
		_networkManager.Client.MasterService.GuildService.OnLeavedGuild += OnEnteredOrLeavedGuild;
		// Shows stored coins minus the forgotten pot, clamped to the range from 0 to stored coins.
		// With 500 coins and a pot of 120 this gives 380; a pot of 700 gives 0; a pot of -50 gives
		// 550, which is clamped to 500. A later change to the entity's coins passes through the
		// subscription, which writes the raw value without this subtraction.
		Coins = Mathf.Clamp(dbEntity.Coins - PotBonusContext.CalcForgottenPot(_networkManager, TutorialDataHandler), 0, dbEntity.Coins);
		Crystals = dbEntity.Gold;
		InitLevel(new UserLevel(dbEntity.XP));
		Flag = dbEntity.Country;
	}

	private void OnEnteredOrLeavedGuild(QuaneRel.Db.Model.Entities.Guild.PublishedInfo info)
	{
		this.InitGuildName();
	}

	/// <summary>
	/// Clearing first keeps repeated calls from stacking duplicate watchers. Any exception is
	/// logged and swallowed, and only the watchers added before the failure remain.
	/// </summary>
	private void UserEntitySubscribe()
	{
		this._clientDisposables.Clear();
		try
		{
			_networkManager.Client.User.DbEntity.ObserveEveryValueChanged(u => u.Nickname, FrameCountType.Update, false).Subscribe(SetNickname).AddTo(this._clientDisposables);
			// Coin and crystal changes are dropped while ManualStatUpdate is true.
			// ObserveEveryValueChanged emits only when the value changes, so a change made during
			// that window is not sent again after the flag is cleared.
			_networkManager.Client.User.DbEntity.ObserveEveryValueChanged(u => u.Coins, FrameCountType.Update, false).Where(v => !this.ManualStatUpdate).Subscribe(delegate(int coins)
			{
				this.Coins = coins;
			}).AddTo(this._clientDisposables);
			_networkManager.Client.User.DbEntity.ObserveEveryValueChanged(u => u.Gold, FrameCountType.Update, false).Where(v => !this.ManualStatUpdate).Subscribe(delegate(int gold)
			{
				this.Crystals = gold;
			}).AddTo(this._clientDisposables);
			// Any change in XP recomputes level and progress from the entity.
			_networkManager.Client.User.DbEntity.ObserveEveryValueChanged(u => u.XP, FrameCountType.Update, false).Subscribe(delegate(int xp)
			{
				this.InitLevel(new UserLevel(xp));
			}).AddTo(this._clientDisposables);
			_networkManager.Client.User.DbEntity.ObserveEveryValueChanged(u => u.Country, FrameCountType.Update, false).Subscribe(delegate(string country)
			{
				this.Flag = country;
			}).AddTo(this._clientDisposables);
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
		}
	}

	/// <summary>
	/// A null or empty nickname is replaced by the localized STUB_NICKNAME text.
	/// </summary>
	private void SetNickname(string nickname)
	{
		this.Nickname = (string.IsNullOrEmpty(nickname) ? Language.Get("STUB_NICKNAME", "localization") : nickname);
	}

	/// <summary>
	/// Full opacity needs a rank number above 0 and either no expiration or one still ahead of
	/// server time. For example, rank 2 expiring 10 seconds from now gives 1. Rank 2 that expired 5
	/// seconds ago gives 0.3, and so does rank 0. VipRank itself is not set here.
	/// </summary>
	public void UpdateVipRank()
	{
		var date = this._networkManager.Client.ServerUtcNow;
		var vipResult = this._networkManager.Client.User.DbEntity.GetVipRankStatus(date);

		var vipEnabled = vipResult.Rank.Nr > 0 && (vipResult.Expiration == null || vipResult.Expiration.Value.ExpirationAt.Subtract(date).TotalSeconds > 0);
		VipOpacity = (vipEnabled ? 1f : 0.3f);
	}

	[Inject]
	public HeaderTutorialManager TutorialManager { get; set; }

	[Inject]
	public TutorialDataHandler TutorialDataHandler { get; set; }

	public Property<bool> UnderageProperty
	{
		get
		{
			return this._privateUnderageProperty;
		}
	}

	public bool Underage
	{
		get
		{
			return this.UnderageProperty.GetValue();
		}
		set
		{
			this.UnderageProperty.SetValue(value, false);
		}
	}

	/// <summary>
	/// When the settings mark the user as underage, GuildName is left as it was. Otherwise it shows
	/// the guild name, or the localized USER_NOT_IN_CLAN text when the user is not in a guild.
	/// </summary>
	private void InitGuildName()
	{
		this.Underage = SettingsDataSerializer.Instance.SettingsData.UnderAge;
		if (!this.Underage)
		{
			this.GuildName = ((!this._networkManager.Client.MasterService.GuildService.InGuild) ? Language.Get("USER_NOT_IN_CLAN", "localization") : this._networkManager.Client.MasterService.GuildService.Guild.Name);
		}
	}

	/// <summary>
	/// When true, the entity watchers stop copying coins and crystals, so other code can drive
	/// those two values itself.
	/// </summary>
	public bool ManualStatUpdate { get; set; }

	/// <summary>
	/// Level and XP are read from the user entity, and the XP bounds come from the balance tables.
	/// Level is the injected UserLevelContext, so it must be set before this runs.
	/// </summary>
	private void InitLevel(IUserLevel level)
	{
		this.Level.Level = this._networkManager.Client.User.DbEntity.Level;
		// Progress is the percentage through the current level. For example, at level 5 with a
		// minimum of 1000 XP, a delta of 500 and 1250 XP, the result is 100 * 250 / 500 = 50. A
		// delta of 0 would divide by zero in float arithmetic.
		this.Level.LevelProgress = 100f * (float)(this._networkManager.Client.User.DbEntity.XP - this._networkManager.Client.Balance.Player.GetMinXPForLevel(this.Level.Level)) / (float)this._networkManager.Client.Balance.Player.GetXPDeltaToNextLevel(this.Level.Level);
		SimpleLogger.Logger.Log("Level = " + this.Level.Level + ", LevelProgress = " + this.Level.LevelProgress, false);
	}

	public Property<string> NicknameProperty
	{
		get
		{
			return this._privateNicknameProperty;
		}
	}

	public string Nickname
	{
		get
		{
			return this.NicknameProperty.GetValue();
		}
		set
		{
			this.NicknameProperty.SetValue(value, false);
		}
	}

	public Property<string> GuildNameProperty
	{
		get
		{
			return this._privateGuildNameProperty;
		}
	}

	public string GuildName
	{
		get
		{
			return this.GuildNameProperty.GetValue();
		}
		set
		{
			this.GuildNameProperty.SetValue(value, false);
		}
	}

	[Inject]
	public UserLevelContext Level
	{
		get
		{
			return this.UserLevelEzVariableContext.Value;
		}
		set
		{
			this.UserLevelEzVariableContext.Value = value;
		}
	}

	[Inject]
	public UINamesContext UINames
	{
		get
		{
			return this.UINamesEzVariableContext.Value;
		}
		set
		{
			this.UINamesEzVariableContext.Value = value;
		}
	}

	[Inject]
	public PowerContext Power
	{
		get
		{
			return this.PowerEzVariableContext.Value;
		}
		set
		{
			this.PowerEzVariableContext.Value = value;
		}
	}

	public Property<Vector3> HeaderPosProperty
	{
		get
		{
			return this._privateHeaderPosProperty;
		}
	}

	public Vector3 HeaderPos
	{
		get
		{
			return this.HeaderPosProperty.GetValue();
		}
		set
		{
			this.HeaderPosProperty.SetValue(value, false);
		}
	}

	public Property<Vector3> FooterPosProperty
	{
		get
		{
			return this._privateFooterPosProperty;
		}
	}

	public Vector3 FooterPos
	{
		get
		{
			return this.FooterPosProperty.GetValue();
		}
		set
		{
			this.FooterPosProperty.SetValue(value, false);
		}
	}

	public Property<float> SplashesPosProperty
	{
		get
		{
			return this._privateSplashesPosProperty;
		}
	}

	public float SplashesPos
	{
		get
		{
			return this.SplashesPosProperty.GetValue();
		}
		set
		{
			this.SplashesPosProperty.SetValue(value, false);
		}
	}

	public Property<bool> VisibleProperty
	{
		get
		{
			return this._privateVisibleProperty;
		}
	}

	public bool Visible
	{
		get
		{
			return this.VisibleProperty.GetValue();
		}
		set
		{
			this.VisibleProperty.SetValue(value, false);
		}
	}

	public Property<bool> PanelFlagProperty
	{
		get
		{
			return this._privatePanelFlagProperty;
		}
	}

	public bool PanelFlag
	{
		get
		{
			return this.PanelFlagProperty.GetValue();
		}
		set
		{
			this.PanelFlagProperty.SetValue(value, false);
		}
	}

	public Property<int> CoinsProperty
	{
		get
		{
			return this._privateCoinsProperty;
		}
	}

	public int Coins
	{
		get
		{
			return this.CoinsProperty.GetValue();
		}
		set
		{
			this.CoinsProperty.SetValue(value, false);
		}
	}

	public Property<int> CrystalsProperty
	{
		get
		{
			return this._privateCrystalsProperty;
		}
	}

	public int Crystals
	{
		get
		{
			return this.CrystalsProperty.GetValue();
		}
		set
		{
			this.CrystalsProperty.SetValue(value, false);
		}
	}

	public Property<string> FlagProperty
	{
		get
		{
			return this._privateFlagProperty;
		}
	}

	public string Flag
	{
		get
		{
			return this.FlagProperty.GetValue();
		}
		set
		{
			this.FlagProperty.SetValue(value, false);
		}
	}

	[Inject]
	public CharacterClassLevelContext CharacterClassLevel
	{
		get
		{
			return this.CharacterClassLevelEzVariableContext.Value;
		}
		set
		{
			this.CharacterClassLevelEzVariableContext.Value = value;
		}
	}

	public Property<Vector3> PositionProperty
	{
		get
		{
			return this._privatePositionProperty;
		}
	}

	public Vector3 Position
	{
		get
		{
			return this.PositionProperty.GetValue();
		}
		set
		{
			this.PositionProperty.SetValue(value, false);
		}
	}

	[Inject]
	public RewardInfoContainer RewardInfo
	{
		get
		{
			return this.RewardInfoEzVariableContext.Value;
		}
		set
		{
			this.RewardInfoEzVariableContext.Value = value;
		}
	}

	public Property<UnityEngine.Animator> AnimatorProperty
	{
		get
		{
			return this._privateAnimatorProperty;
		}
	}

	public UnityEngine.Animator Animator
	{
		get
		{
			return this.AnimatorProperty.GetValue();
		}
		set
		{
			this.AnimatorProperty.SetValue(value, false);
		}
	}

	public Property<int> VipRankProperty
	{
		get
		{
			return this._privateVipRankProperty;
		}
	}

	public int VipRank
	{
		get
		{
			return this.VipRankProperty.GetValue();
		}
		set
		{
			this.VipRankProperty.SetValue(value, false);
		}
	}

	public Property<float> VipOpacityProperty
	{
		get
		{
			return this._privateVipOpacityProperty;
		}
	}

	public float VipOpacity
	{
		get
		{
			return this.VipOpacityProperty.GetValue();
		}
		set
		{
			this.VipOpacityProperty.SetValue(value, false);
		}
	}

	/// <summary>
	/// Hides the back button and raises OnShowScore.
	/// </summary>
	public void Back()
	{
		this.BackButtonVisible = false;
		this.ShowScore();
	}

	public Property<bool> BackButtonVisibleProperty
	{
		get
		{
			return this._privateBackButtonVisibleProperty;
		}
	}

	public bool BackButtonVisible
	{
		get
		{
			return this.BackButtonVisibleProperty.GetValue();
		}
		set
		{
			this.BackButtonVisibleProperty.SetValue(value, false);
		}
	}

	/// <summary>
	/// Does nothing when there are no subscribers.
	/// </summary>
	public void ShowScore()
	{
		if (this.OnShowScore != null)
		{
			this.OnShowScore();
		}
	}

	[Inject]
	public MovingCounter PotionCounter { get; set; }

	[Inject]
	public MovingCounter CoinCounter { get; set; }

	[Inject]
	public MovingCounter CrystalCounter { get; set; }

	[Inject]
	public RefillPotionPopup RefillPotionPopup { get; set; }

	/// <summary>
	/// Sets all three counter values, even zero ones, but shows only those above zero. Coins and
	/// crystals shown in the header drop by the same amount: with 1000 coins and coins = 200, the
	/// header shows 800 and the counter shows 200.
	/// </summary>
	public void ShowCounters(int potions, int coins, int crystals)
	{
		// The refill popup is told the potion count minus the potions passed in here.
		RefillPotionPopup.FullPotions = _networkManager.Client.User.DbEntity.GetPotions(_networkManager.Client.ServerUtcNow) - potions;
		this.PotionCounter.Value = potions;
		this.CoinCounter.Value = coins;
		this.CrystalCounter.Value = crystals;
		if (potions > 0)
		{
			this.PotionCounter.Visible = true;
		}
		if (coins > 0)
		{
			Coins -= coins;
			this.CoinCounter.Visible = true;
		}
		if (crystals > 0)
		{
			this.Crystals -= crystals;
			this.CrystalCounter.Visible = true;
		}
		// When all three amounts are zero, the animation and the hide timer are skipped. A
		// negative amount is neither shown nor subtracted, but it still triggers the animation.
		if (potions == 0 && coins == 0 && crystals == 0)
		{
			return;
		}
		this.Animator.SetTrigger("fight.in");
		// After 45 Update frames, all three counters are hidden. The subscription is kept so
		// Dispose can cancel it early.
		this._countersDisposable = Observable.TimerFrame(45, FrameCountType.Update).Subscribe<long>(delegate (long _)
		{
			this.PotionCounter.Visible = false;
			this.CoinCounter.Visible = false;
			this.CrystalCounter.Visible = false;
		});
	}

	[Inject]
	public FreezePowerPopup FreezePowerPopup { get; set; }

	/// <summary>
	/// Depends on the injected FreezePowerPopup, which Flush sets to null.
	/// </summary>
	public void FreezePower()
	{
		SimpleLogger.Logger.Log("Freeze power", false);
		this.FreezePowerPopup.ShowPopup();
	}

	public Property<string> AnimationProperty
	{
		get
		{
			return this._privateAnimationProperty;
		}
	}

	public string Animation
	{
		get
		{
			return this.AnimationProperty.GetValue();
		}
		set
		{
			this.AnimationProperty.SetValue(value, false);
		}
	}

	public Property<bool> TouchEnabledProperty
	{
		get
		{
			return this._privateTouchEnabledProperty;
		}
	}

	public bool TouchEnabled
	{
		get
		{
			return this.TouchEnabledProperty.GetValue();
		}
		set
		{
			this.TouchEnabledProperty.SetValue(value, false);
		}
	}

	/// <summary>
	/// Plays the header's entry animation through the bound Animator, which must already be
	/// assigned.
	/// </summary>
	public void Show()
	{
		this.Animator.SetTrigger("in");
	}

	/// <summary>
	/// No action is needed to hide the header.
	/// </summary>
	public void Hide()
	{
	}

	/// <summary>
	/// Releases the freeze-power popup and the tutorial manager. FreezePower dereferences the
	/// popup.
	/// </summary>
	public void Flush()
	{
		this.FreezePowerPopup = null;
		TutorialManager = null;
	}

	[Inject]
	public IWindowsHandler WindowsHandler { get; set; }

	[Inject]
	public StatContext StatContext { get; set; }

	/// <summary>
	/// Logs the UI event and plays a click sound, then tells StatContext to show the user profile.
	/// The StatPanel window is opened only when StatContext is not already visible, and the
	/// panel-open sound plays after that.
	/// </summary>
	public void OpenProfile()
	{
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("profile");
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);
		StatContext.ShowUserProfile();
		if (!this.StatContext.Visible)
		{
			this.WindowsHandler.ShowWindowByName(UnityClient.UI.WindowType.StatPanel, false);
		}
		AudioManager.Instance.PlayUISound(MenuSound.UI.ProfilePanelOpen, SoundPriority.High, false, false);
	}

	/// <summary>
	/// Destroys the three injected counters and detaches the guild handlers with the same method
	/// group that was attached. It then drops every entity watcher and cancels any hide timer still
	/// pending from ShowCounters.
	/// </summary>
	public void Dispose()
	{
		this.PotionCounter.Destroy();
		this.CoinCounter.Destroy();
		this.CrystalCounter.Destroy();
		_networkManager.Client.MasterService.GuildService.OnEnteredGuild -= OnEnteredOrLeavedGuild;
		_networkManager.Client.MasterService.GuildService.OnLeavedGuild -= OnEnteredOrLeavedGuild;
		this._clientDisposables.Clear();
		this._countersDisposable.Dispose();
	}
}
