/*
 * Drives the panel for unlocking a locked hero. SelectHero fills bindable properties (prices, rank
 * progress, goblet requirement, Facebook option) for the UI, and Buy, Unlock and UnlockByFBLogin
 * send the player's choice to the hero store or to a Facebook login. The constructor subscribes to
 * the store's purchase event and the view loader's load event. Initialize subscribes to the
 * Facebook events, because FacebookHandler is property-injected and not yet set when the
 * constructor runs. A finished purchase hides the panel and resets an analytics counter, a
 * successful Facebook login zeroes both prices, and Dispose removes all four subscriptions.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.InGame;
using QuaneRel.Socials;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.Utils;
using Ninject;
using UnityClient;
using UnityClient.Heroes;
using UnityClient.Store;
using UnityEngine;

public class HeroUnlockerContext : Context, IDisposable, IInitializable
{
    private readonly IHeroStore _heroStore;
    private readonly INetworkManager _networkManager;
    private readonly HeroesNotificationHandler _heroesNotificationHandler;
    private readonly FacebookService _facebookService;
    private readonly GCManager _gcManager;
    private readonly IdleHeroViewLoader _idleHeroViewLoader;
    /// <summary>
    /// Set only by SelectHero. Buy, Unlock, UnlockByFBLogin and OnAfterFBBonus all dereference it,
    /// so SelectHero must run before any of them.
    /// </summary>
    private IdleHero _selectedHero;

    /// <summary>
    /// Each private EZData property here backs a public pair in the properties region: the Property
    /// object that views bind to, and a plain accessor that reads and writes through
    /// GetValue/SetValue so bound views see every change.
    /// </summary>
    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();

    private readonly EZData.Property<int> _privateUnlockPriceForCoinsProperty = new EZData.Property<int>();

    private readonly EZData.Property<int> _privateUnlockPriceForGoldProperty = new EZData.Property<int>();

    private readonly EZData.Property<bool> _privateUnlockForFBProperty = new EZData.Property<bool>();

    private readonly EZData.Property<int> _privateCurrentRankProperty = new EZData.Property<int>();

    private readonly EZData.Property<int> _privateRequiredRankProperty = new EZData.Property<int>();

    private readonly EZData.Property<bool> _privateHasRequiredRankProperty = new EZData.Property<bool>();

    private readonly EZData.Property<string> _privateRequiredConditionProperty = new EZData.Property<string>();

    private readonly EZData.Property<float> _privatePlayerRankProgressProperty = new EZData.Property<float>();

    private readonly EZData.Property<bool> _privateGobletRequiredProperty = new EZData.Property<bool>();

    private readonly EZData.Property<Color> _privateGobletTypeProperty = new EZData.Property<Color>();

    private readonly EZData.Property<string> _privateRightAnimationProperty = new EZData.Property<string>();

    /// <summary>
    /// Unlike the other properties, this one starts with an instance rather than the type's default
    /// value.
    /// </summary>
    private readonly EZData.Property<TipInteractableElement> _privateInteractableUnlockProperty = new EZData.Property<TipInteractableElement>(new TipInteractableElement());

    public event Action<IdleHero> OnUnlockPressed;

    public HeroUnlockerContext(INetworkManager networkManager, IHeroStore heroStore, IdleHeroViewLoader idleHeroViewLoader,
        HeroesNotificationHandler heroesNotificationHandler,
        FacebookService facebookService,
        GCManager gcManager)
    {
        _networkManager = networkManager;
        _heroStore = heroStore;
        _idleHeroViewLoader = idleHeroViewLoader;
        _heroesNotificationHandler = heroesNotificationHandler;
        _facebookService = facebookService;
        _gcManager = gcManager;

        // These two handlers are removed again in Dispose.
        _heroStore.OnHeroPurchased += heroStore_OnHeroPurchased;
        _idleHeroViewLoader.OnHeroLoaded += heroLoader_OnHeroLoaded;
    }

    [Ninject.Inject]
    public HeroesScreenContext HeroesScreen { get; set; }

    [Ninject.Inject]
    public HowToPlayHeroPopup HowToPlayHeroPopup { get; set; }

    [Ninject.Inject]
    public FrictionlessPurchasePopup FrictionlessPurchasePopup { get; set; }

    [Ninject.Inject]
    public FacebookHandler FacebookHandler { get; set; }


    /// <summary>
    /// Ninject calls this after property injection, so FacebookHandler is available here, which it
    /// is not in the constructor.
    /// </summary>
    public void Initialize()
    {
        _facebookService.OnLoginFinished += OnFBLogin;
        FacebookHandler.OnBonusAfterLogin += this.OnAfterFBBonus;
    }

    private void heroLoader_OnHeroLoaded()
    {
        // Turns the current Visible flag into the right-table slide animation once a hero view
        // finishes loading. If SelectHero hid the panel for an unlocked hero, the table slides out
        // at that point.
        RightAnimation = Visible ? "menu.righttable.in" : "menu.righttable.out";
    }

    private void heroStore_OnHeroPurchased(IdleHero hero)
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUnlockHeroEvent(hero);

        // The archer tutorial popup is shown here only while no Facebook bonus is pending. When a
        // bonus is pending, OnAfterFBBonus shows the popup instead once the bonus arrives.
        if (hero.Character.PublicInfo.ClassId == (int)CharacterType.Archer && !FacebookHandler.WaitingBonusNow)
        {
            HowToPlayHeroPopup.Show(hero);
        }

        // Hides the panel and starts the slide-out right away, without waiting for a hero view
        // load.
        Visible = false;
        RightAnimation = "menu.righttable.out";
        SimpleLogger.Logger.Log();
        // Resets the counter and then calls Store so the reset value is kept.
        CustomAnalyticsHandler.Instance.Data.BattlesSinceItemUpgradeOrHeroPurchase = 0;
        CustomAnalyticsHandler.Instance.Store();
    }

    public void SelectHero(IdleHero hero)
    {
        _selectedHero = hero;

        // For an already unlocked hero the panel is hidden and everything below is skipped, so the
        // price, rank and goblet properties keep the previous hero's values.
        Visible = !_selectedHero.Unlocked;
        if (!Visible)
            return;


        // The localization key is built from the upper-cased name, so a hero named "Knight" looks
        // up "KNIGHT_FULLNAME".
        string heroName = Language.Get(hero.Name.ToUpper() + "_FULLNAME");

        CurrentRank = _networkManager.Client.User.DbEntity.Level;
        RequiredRank = _selectedHero.PlayerRankForUnlock;
        // Percentage of the way through the current level. Because 100f makes the numerator a
        // float, the division is not truncated. Example: level minimum 1000 XP, player XP 1250,
        // delta to next level 500 gives 100 * 250 / 500 = 50.
        PlayerRankProgress = 100f * (_networkManager.Client.User.DbEntity.XP - _networkManager.Client.Balance.Player.GetMinXPForLevel(CurrentRank)) /
                             _networkManager.Client.Balance.Player.GetXPDeltaToNextLevel(CurrentRank);
        // Taken from the hero's NeedRankForUnlock flag, not from comparing CurrentRank with
        // RequiredRank.
        HasRequiredRank = !_selectedHero.NeedRankForUnlock;
        RequiredCondition = string.Format(Language.Get("HERO_RANK_UNLOCK_CONDITION"), heroName, RequiredRank);
        UnlockPriceForCoins = _selectedHero.Character.PublicInfo.Class.CoinsPrice;
        UnlockPriceForGold = _selectedHero.Character.PublicInfo.Class.GoldPrice;
        // The Facebook unlock is offered only when the saved settings do not mark the player as
        // under age and the hero's class allows a free Facebook unlock.
        UnlockForFB = !SettingsDataSerializer.Instance.SettingsData.UnderAge && _selectedHero.Character.PublicInfo.Class.CanUseFreeUnlockByFacebook;

        if (_selectedHero.Character.PublicInfo.Class.RequiresGoblet != 0)
        {
            TournamentGobletType goblet = _selectedHero.Character.PublicInfo.Class.RequiresGoblet;
            User user = _networkManager.Client.User.DbEntity;

            // Starts true only for the three known goblet kinds. Any other nonzero value leaves it
            // false and leaves GobletType unchanged.
            GobletRequired = (goblet == TournamentGobletType.Global || goblet == TournamentGobletType.Guild || goblet == TournamentGobletType.Character);

            switch (goblet)
            {
                case TournamentGobletType.Global:
                    GobletType = Color.white;
                    // Owning at least one goblet of the matching kind waives the requirement;
                    // Character has no such check and stays required.
                    if (user.TournamentGobletsGlobal > 0) GobletRequired = false;
                    break;
                case TournamentGobletType.Guild:
                    GobletType = new Color32(111, 255, 243, 255);
                    if (user.TournamentGobletsGuild > 0) GobletRequired = false;
                    break;
                case TournamentGobletType.Character:
                    GobletType = new Color32(75, 75, 75, 255);
                    break;
            }
        }
        else
        {
            // Cleared explicitly so a previous hero's requirement does not carry over. GobletType
            // keeps whatever colour it last had.
            GobletRequired = false;
        }
        
        SimpleLogger.Logger.Log("AnyHeroSelected,Goblet="+ GobletRequired);


        // If the player is already logged in, selecting a hero with the Facebook option runs the
        // Facebook path at once, which zeroes both prices through OnFBLogin.
        if (UnlockForFB && _facebookService.IsLoggedIn)
            UnlockByFBLogin();
    }

    public void ReloadHero(int characterClassId)
    {
    }

    /// <summary>
    /// Coin purchase. Heroes that are unplayable or already unlocked are ignored without a click
    /// sound. If the store reports the player cannot pay in coins, a purchase popup opens and the
    /// method stops. Otherwise it logs an event when the price is positive and calls
    /// _heroStore.Do(). Unlike Unlock, it does not raise OnUnlockPressed.
    /// </summary>
    public void Buy()
    {
        if (!_selectedHero.IsPlayable)
            return;

        if (_selectedHero.Unlocked)
            return;

        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);

        if (!_heroStore.CanUnlockForCoins())
        {
            string title = string.Format(Language.Get("HERO_UNLOCKER_UNLOCK_FOR_COINS"), _selectedHero.Name);
            string description = Language.Get("HERO_UNLOCKER_UNLOCK_FOR_COINS_DESC");

            // The popup receives the store's own UnlockForCoinPrice, not the bound
            // UnlockPriceForCoins value.
            FrictionlessPurchasePopup.Show(title, description, _heroStore, Currency.Coin, _heroStore.UnlockForCoinPrice);
            return;
        }

        if (UnlockPriceForCoins > 0)
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("buy_gold");
        }

        _heroStore.Do();
    }

    /// <summary>
    /// Gold counterpart of Buy, using the same guards and popup fallback. It additionally raises
    /// OnUnlockPressed just before calling the store.
    /// </summary>
    public void Unlock()
    {
        if (!_selectedHero.IsPlayable)
            return;

        if (_selectedHero.Unlocked)
            return;

        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);

        if (!_heroStore.CanUnlockForGold())
        {
            string title = string.Format(Language.Get("HERO_UNLOCKER_UNLOCK_FOR_GOLD"), _selectedHero.Name);
            string description = Language.Get("HERO_UNLOCKER_UNLOCK_FOR_GOLD_DESC");

            // As in Buy, the price passed is the store's UnlockForGoldPrice rather than the bound
            // property.
            FrictionlessPurchasePopup.Show(title, description, _heroStore, Currency.Gold, _heroStore.UnlockForGoldPrice);
            return;
        }

        if (UnlockPriceForGold > 0)
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("buy_gems");
        }

        if (OnUnlockPressed != null)
            OnUnlockPressed(_selectedHero);
        SimpleLogger.Logger.Log();
        _heroStore.Do();
    }

    /// <summary>
    /// Raises OnUnlockPressed before checking the login. When not logged in, it starts a login and
    /// returns; the OnLoginFinished subscription later calls OnFBLogin with the result. When
    /// already logged in, it launches the handler and applies the success path directly.
    /// </summary>
    public void UnlockByFBLogin()
    {
        if (!_selectedHero.IsPlayable)
            return;

        if (_selectedHero.Unlocked)
            return;

        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
        if (OnUnlockPressed != null)
            OnUnlockPressed(_selectedHero);

        if (!_facebookService.IsLoggedIn) { FacebookHandler.Login(true, false); return; }

        FacebookHandler.LaunchHandler();
        OnFBLogin(true);
    }

    /// <summary>
    /// A failed login changes nothing. On success the Facebook option is hidden and both prices
    /// become 0, so the bound panel shows the unlock as free.
    /// </summary>
    private void OnFBLogin(bool res)
    {
        if (!res) return;
        SimpleLogger.Logger.Log();
        UnlockForFB = false;
        UnlockPriceForGold = UnlockPriceForCoins = 0;
    }

    /// <summary>
    /// Shows the archer tutorial only if the heroes screen is visible, the selected hero is an
    /// Archer and a bonus was granted. This pairs with the WaitingBonusNow check in
    /// heroStore_OnHeroPurchased.
    /// </summary>
    private void OnAfterFBBonus(bool bonus)
    {
        if (!HeroesScreen.Visible) return;

        if (_selectedHero.Character.PublicInfo.ClassId == (int)CharacterType.Archer)
        {
            if (bonus)
                HowToPlayHeroPopup.Show(_selectedHero);
        }
    }

    #region properties
    /// <summary>
    /// Views observe VisibleProperty. Setting Visible goes through SetValue, which is what the
    /// panel and RightAnimation logic rely on.
    /// </summary>
    public EZData.Property<bool> VisibleProperty
    {
        get { return this._privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return this.VisibleProperty.GetValue(); }
        set { this.VisibleProperty.SetValue(value); }
    }

    public EZData.Property<int> UnlockPriceForCoinsProperty
    {
        get { return this._privateUnlockPriceForCoinsProperty; }
    }

    public int UnlockPriceForCoins
    {
        get { return this.UnlockPriceForCoinsProperty.GetValue(); }
        set { this.UnlockPriceForCoinsProperty.SetValue(value); }
    }

    public EZData.Property<int> UnlockPriceForGoldProperty
    {
        get { return this._privateUnlockPriceForGoldProperty; }
    }

    public int UnlockPriceForGold
    {
        get { return this.UnlockPriceForGoldProperty.GetValue(); }
        set { this.UnlockPriceForGoldProperty.SetValue(value); }
    }

    public EZData.Property<bool> UnlockForFBProperty
    {
        get { return this._privateUnlockForFBProperty; }
    }

    public bool UnlockForFB
    {
        get { return this.UnlockForFBProperty.GetValue(); }
        set { this.UnlockForFBProperty.SetValue(value); }
    }

    public EZData.Property<int> CurrentRankProperty
    {
        get { return this._privateCurrentRankProperty; }
    }

    public int CurrentRank
    {
        get { return this.CurrentRankProperty.GetValue(); }
        set { this.CurrentRankProperty.SetValue(value); }
    }

    public EZData.Property<int> RequiredRankProperty
    {
        get { return this._privateRequiredRankProperty; }
    }

    public int RequiredRank
    {
        get { return this.RequiredRankProperty.GetValue(); }
        set { this.RequiredRankProperty.SetValue(value); }
    }

    public EZData.Property<bool> HasRequiredRankProperty
    {
        get { return this._privateHasRequiredRankProperty; }
    }

    public bool HasRequiredRank
    {
        get { return this.HasRequiredRankProperty.GetValue(); }
        set { this.HasRequiredRankProperty.SetValue(value); }
    }

    public EZData.Property<string> RequiredConditionProperty
    {
        get { return this._privateRequiredConditionProperty; }
    }

    public string RequiredCondition
    {
        get { return this.RequiredConditionProperty.GetValue(); }
        set { this.RequiredConditionProperty.SetValue(value); }
    }

    public EZData.Property<float> PlayerRankProgressProperty
    {
        get { return this._privatePlayerRankProgressProperty; }
    }

    public float PlayerRankProgress
    {
        get { return this.PlayerRankProgressProperty.GetValue(); }
        set { this.PlayerRankProgressProperty.SetValue(value); }
    }

    public EZData.Property<bool> GobletRequiredProperty
    {
        get { return this._privateGobletRequiredProperty; }
    }

    public bool GobletRequired
    {
        get { return this.GobletRequiredProperty.GetValue(); }
        set { this.GobletRequiredProperty.SetValue(value); }
    }

    public EZData.Property<Color> GobletTypeProperty
    {
        get { return this._privateGobletTypeProperty; }
    }

    public Color GobletType
    {
        get { return this.GobletTypeProperty.GetValue(); }
        set { this.GobletTypeProperty.SetValue(value); }
    }

    public EZData.Property<string> RightAnimationProperty
    {
        get { return this._privateRightAnimationProperty; }
    }

    public string RightAnimation
    {
        get { return this.RightAnimationProperty.GetValue(); }
        set { this.RightAnimationProperty.SetValue(value); }
    }

    public EZData.Property<TipInteractableElement> InteractableUnlockProperty
    {
        get { return _privateInteractableUnlockProperty; }
    }

    /// <summary>
    /// Unlike the other bound values, this one is not assigned anywhere in this class after
    /// construction.
    /// </summary>
    public TipInteractableElement InteractableUnlock
    {
        get { return InteractableUnlockProperty.GetValue(); }
        set { InteractableUnlockProperty.SetValue(value); }
    }
    #endregion



    /// <summary>
    /// Removes the constructor's and Initialize's subscriptions. It dereferences FacebookHandler,
    /// so it relies on injection having happened.
    /// </summary>
    public void Dispose()
    {
        _heroStore.OnHeroPurchased -= heroStore_OnHeroPurchased;
        _idleHeroViewLoader.OnHeroLoaded -= heroLoader_OnHeroLoaded;

        _facebookService.OnLoginFinished -= OnFBLogin;
        FacebookHandler.OnBonusAfterLogin -= this.OnAfterFBBonus;
    }
}
