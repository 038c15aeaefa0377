/*
 * Drives the popup in which the player changes nickname and country flag, either for free or as a
 * paid product. Initialize fills the fields from the stored user and the nickname product.
 * Purchase checks the name locally and hands it to the purchaser, whose success and failure events
 * come back to this class to close the popup or show an error. The popup is shown by placing
 * itself first in the injected popup queue and closed by removing itself. The Visible setter runs
 * the in and out animations and delays the hidden state by 200 ms.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.Messaging;
using UnityClient.Store.Purchasers;
using UnityClient.UI;
using UnityEngine;

public class UserNamePurchaserPopup : Context, IDisposable, IQueablePopup, IVisible
{
    private readonly UserNamePurchaser _userNamePurchaser;
    private readonly INetworkManager _networkManager;
    
    /// <summary>
    /// While this is false the popup must not be dismissed; ClosePopup does nothing until it is
    /// true again.
    /// </summary>
    private bool _canClose = true;
    /// <summary>
    /// Holds the player's stored country after Initialize normalises it. Purchase compares Flag
    /// with it to detect an unchanged choice.
    /// </summary>
    private string _dbCountry;
    /// <summary>
    /// Pending timer that finishes hiding the popup. It starts as Disposable.Empty, so the first
    /// Visible assignment has something to dispose.
    /// </summary>
    private IDisposable _animDisposable = Disposable.Empty;
    private int _vipRankOnShow;
    /// <summary>
    /// These are property-injected by Ninject, so they are set after the constructor runs and
    /// cannot be used inside it.
    /// </summary>
    [Inject] public CycleCountyLanguagePopup CountryLanguagePopup { get; set; }
    [Inject] public DialogPopup DialogPopup { get; set; }

    public UserNamePurchaserPopup(INetworkManager networkManager, 
        UserNamePurchaser userNamePurchaser, 
        ShadowPopup shadowPopup)
    {
        _networkManager = networkManager;
        _userNamePurchaser = userNamePurchaser;
        shadowPopup.Register(this);

        _userNamePurchaser.OnUserRegisterSuccessfull += userNamePurchaser_OnUserRegisterSuccessfull;
        _userNamePurchaser.OnRegisterFailed += OnRegisterFailed;

        VisibleProperty.OnChange += visibleProperty_OnChange;
        NameProperty.OnChange += nameProperty_OnChange;
    }

    /// <summary>
    /// Must run before the popup is shown, since it loads the name, price and flag displayed in it.
    /// Passing canClose false hides the cancel button and blocks ClosePopup until a name change
    /// succeeds.
    /// </summary>
    public void Initialize(bool canClose = true)
    {
        SimpleLogger.Logger.Log<UserNamePurchaserPopup>("Initialize, calClose: " + canClose);
        _userNamePurchaser.Initialize();
        Name = _networkManager.Client.User.DbEntity.Nickname;
        PriceVisible = !_userNamePurchaser.HasFreeNickname;
        NicknameError = string.Empty;
        _dbCountry = _networkManager.Client.User.DbEntity.Country;
        if (_dbCountry != null) { _dbCountry = _dbCountry.ToLower(); }

        // The country is lower-cased before these checks, so "XX" and "GB" are caught as well. A
        // missing, empty or "xx" code becomes "au", and "gb" becomes "uk".
        if (string.IsNullOrEmpty(_dbCountry) || _dbCountry.Equals("xx"))
        {
            _dbCountry = "au";
        }
        else if(_dbCountry.Equals("gb"))
        {
            _dbCountry = "uk";
        }

        // Any code without a sprite in the "flags2.0" sheet also falls back to "au". Flag
        // therefore ends as a code that has a sprite there, or as "au".
        if(SpriteSheetRepository.Instance.GetSpriteByName(_dbCountry, "flags2.0") == null)
        {
            _dbCountry = "au";
        }
        
        Flag = _dbCountry;

        _canClose = canClose;
        CancelVisible = canClose;
     
        if(_userNamePurchaser.NickameProduct != null)
        {
            // The price is turned into text with the default float formatting. The checks below
            // substitute placeholder text if that text or the currency symbol comes back empty.
            float price = _userNamePurchaser.NickameProduct.Price;
            Price = price.ToString();
            CurrencySymbol = _userNamePurchaser.NickameProduct.CurrencySymbol;
        
            if(string.IsNullOrEmpty(Price))
            {
                Price = "??.??";
            }
            if(string.IsNullOrEmpty(CurrencySymbol))
            {
                CurrencySymbol = "$";  
            }
            
            // A reward of zero or less leaves the promo empty. Otherwise the format groups digits
            // in threes separated by spaces, and Trim drops the leading spaces left by unused
            // placeholders. For example, 1500 becomes "1 500" before it is inserted into the
            // localized promo text.
            int vipReward = FuseboxxManager.Instance.GetVipPointsForBuyNickname();
            VipPromo = vipReward <= 0? string.Empty : string.Format(
                Language.Get("VIP_NICKNAME_PROMO"), string.Format("{0:### ### ###}", vipReward).Trim()
            );
            SimpleLogger.Logger.Log<UserNamePurchaserPopup>("NicknameProduct found, vip reward: " + vipReward);
        }
        else 
        {
            // Without a product, the same placeholder price and symbol are shown and no promo
            // appears.
            Price = "??.??";
            CurrencySymbol = "$";
            VipPromo = string.Empty;
            SimpleLogger.Logger.Log<UserNamePurchaserPopup>("NickameProduct NULL");
        }
    }

    /// <summary>
    /// Acts only when the popup becomes visible, not when it hides. The PlayerPrefs value read here
    /// goes only into the log, and CountrySensitiveVisible is set to true whatever that value
    /// holds.
    /// </summary>
    private void visibleProperty_OnChange()
    {      
        if(Visible)
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Hint, SoundPriority.High);
            string cSensitive = PlayerPrefs.GetString("CountryIsRealNameSensitive", "#!#CountryIsRealNameSensitive#!#");
            SimpleLogger.Logger.Log<UserNamePurchaserPopup>("OnVisible > CountryIsRealNameSensitive: " + cSensitive);
            CountrySensitiveVisible = true;
            _vipRankOnShow = _networkManager.Client.User.DbEntity.GetVipRank(_networkManager.Client.ServerUtcNow).Nr;
            
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("edit_individual");
            FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Edit_profile_individual);
        }
    }

    /// <summary>
    /// Any edit to the name clears a displayed error, so the message disappears as soon as the
    /// player types.
    /// </summary>
    private void nameProperty_OnChange()
    {
        if(!string.IsNullOrEmpty(NicknameError)) 
        { 
            NicknameError = string.Empty; 
        }
    }

    /// <summary>
    /// The analytics event is sent before validation, so it is recorded even when a check below
    /// rejects the name.
    /// </summary>
    public void Purchase()
    {
        if(_userNamePurchaser.HasFreeNickname) { FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Edit_profile_individual, "change_free"); }
        else {  FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Edit_profile_individual, "change_pay"); }

        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);

        // Writing the trimmed text back to Name fires nameProperty_OnChange, and the error is then
        // cleared explicitly before the checks below can set a new one. A null name becomes empty
        // and then fails the length check.
        Name = Name == null? string.Empty : Name.Trim();
        NicknameError = string.Empty;
        
        // The checks run in order and stop at the first failure, each one setting NicknameError
        // and playing the alert. They reject fewer than three characters after trimming (for
        // example "  ab " has length 2), the same name together with the same flag as stored, the
        // localized placeholder nickname in any letter case, and any name that fails the profanity
        // check.
        if(Name.Length < 3) 
        {
            NicknameError = Language.Get("NICKNAME_THREE_CHAR_NEEDED");
            AudioManager.Instance.PlayUISound(MenuSound.UI.AlertNotify, SoundPriority.High);
            return;
        }

        if(Name.Equals(_networkManager.Client.User.DbEntity.Nickname)
        && Flag.Equals(_dbCountry))
        {
            NicknameError = Language.Get("NICKNAME_ALREADY_HAVE_NICKNAME_AND_COUNTRY");
            AudioManager.Instance.PlayUISound(MenuSound.UI.AlertNotify, SoundPriority.High);
            return;
        }

        if(Name.ToLower().Equals(Language.Get("STUB_NICKNAME").ToLower()))
        {
            NicknameError = Language.Get("NICKNAME_NOT_AVAILABLE");
            AudioManager.Instance.PlayUISound(MenuSound.UI.AlertNotify, SoundPriority.High);
            return;
        }

        if(!ProfanityScript.Instance.Check(Name))
        {
            NicknameError = Language.Get("NICKNAME_TOO_OBSENCE");
            AudioManager.Instance.PlayUISound(MenuSound.UI.AlertNotify, SoundPriority.High);
            return;
        }
        
        SimpleLogger.Logger.Log<UserNamePurchaserPopup>("Purchase: name <" + Name + ">, flag <" + Flag + ">");
        // Only the request is made here. The outcome arrives later through
        // userNamePurchaser_OnUserRegisterSuccessfull or OnRegisterFailed.
        _userNamePurchaser.PurchaseNameAndCountry(Name, Flag);
    }

    public event Action OnUserRegistered;
    private void userNamePurchaser_OnUserRegisterSuccessfull()
    {
        SimpleLogger.Logger.Log<UserNamePurchaserPopup>("Name has been changed");

        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("enter_name");

        // Set before ClosePopup, so a popup opened with canClose false can still close after a
        // successful change.
        _canClose = true;
        MessageBus.Global.Post(this, new UserNameSetMessage());
        ClosePopup();
        
        NicknameError = string.Empty;
    }

    /// <summary>
    /// Most codes become an inline error under the name field. FAILED instead opens the dialog
    /// popup with a transaction error message. The alert sound plays for every code.
    /// </summary>
    private void OnRegisterFailed(UserNamePurchaser.ChangeNickCountyErrorCode errorCode)
    {
        switch(errorCode)
        {
            case UserNamePurchaser.ChangeNickCountyErrorCode.NICKNAME_EXISTS:
                NicknameError = Language.Get("NICKNAME_IS_TAKEN");
                break;
            case UserNamePurchaser.ChangeNickCountyErrorCode.WRONG_COUNTRY_CODE:
                NicknameError =  Language.Get("NICKNAME_COUNTRY_REJECTED");
                break;
            case UserNamePurchaser.ChangeNickCountyErrorCode.WRONG_NICKNAME:
                NicknameError =  Language.Get("NICKNAME_LESS_THEN_THREE_SYMBOLS");
                break;
            case UserNamePurchaser.ChangeNickCountyErrorCode.FAILED:
                DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(string.Format(Language.Get("COMMON_TRANSACTION_ERROR"), "(E4401)"));
                break;
            default:
                NicknameError = Language.Get("NICKNAME_ERROR");
                break;
        }

        AudioManager.Instance.PlayUISound(MenuSound.UI.AlertNotify, SoundPriority.High);
        
        SimpleLogger.Logger.Log<UserNamePurchaserPopup>("OnRegisterFailed: " + errorCode);
    }

    public void ChangeFlag()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("emblem_individual_change");

        string country = Flag;

        // Opens the country picker with the current flag preselected. The cancel callback is
        // empty, so cancelling leaves Flag unchanged.
        CountryLanguagePopup.Call(OnCountrySelected, () => 
        {}, 
        Language.Get("NICKNAME_CHOOSE_COUNTRY").ToUpper(),
        country
        );
    }

    private void OnCountrySelected(string country)
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Edit_profile_individual_choose_emblem, "country_" + country);
        // Lower-cased to the same form Initialize produces, so the comparison with _dbCountry in
        // Purchase does not depend on letter case.
        Flag = country.ToLower();
        Debug.LogError("Country selected: " + country);
    }

    [Inject] public PopupQueue PopupQueue { get; set; }
    public void ShowPopup()
    {
        // AddFirst puts this popup at the front of the queue rather than behind any popups already
        // waiting.
        PopupQueue.AddFirst(this);
        MessageBus.Global.Post(this, new UserSetNamePopupShowMessage());
    }

    public void ClosePopup()
    {
        if(!_canClose) { return; }
        SimpleLogger.Logger.Log("ClosePopup");
        
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("cancel");
        
        // Cleared here so an old error is not still displayed when the popup is shown again.
        NicknameError = string.Empty;
        PopupQueue.RemoveFromQueue(this);
    }

    #region Properties

    #pragma warning disable

    private readonly Property<string> _privateFlagProperty = new Property<string>();
    public Property<string> FlagProperty
    {
        get
        {
            return _privateFlagProperty;
        }
    }
    
    public string Flag
    {
        get {  return FlagProperty.GetValue(); }
        set {  FlagProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateNameProperty = new Property<string>();
    public Property<string> NameProperty
    {
        get
        {
            return _privateNameProperty;
        }
    }
    
    public string Name
    {
        get {  return NameProperty.GetValue(); }
        set {  NameProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privatePriceProperty = new Property<string>();
    public Property<string> PriceProperty
    {
        get
        {
            return _privatePriceProperty;
        }
    }
    
    public string Price
    {
        get {  return PriceProperty.GetValue(); }
        set {  PriceProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateCurrencySymbolProperty = new Property<string>();
    public Property<string> CurrencySymbolProperty
    {
        get
        {
            return _privateCurrencySymbolProperty;
        }
    }
    
    public string CurrencySymbol
    {
        get {  return CurrencySymbolProperty.GetValue(); }
        set {  CurrencySymbolProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privatePriceVisibleProperty = new Property<bool>();
    public Property<bool> PriceVisibleProperty
    {
        get
        {
            return _privatePriceVisibleProperty;
        }
    }

    public bool PriceVisible
    {
        get {  return PriceVisibleProperty.GetValue(); }
        set {  PriceVisibleProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateNicknameErrorProperty = new Property<string>();
    public Property<string> NicknameErrorProperty
    {
        get
        {
            return _privateNicknameErrorProperty;
        }
    }
    
    public string NicknameError
    {
        get {  return NicknameErrorProperty.GetValue(); }
        set {  NicknameErrorProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privateCancelVisibleProperty = new Property<bool>();
    public Property<bool> CancelVisibleProperty
    {
        get
        {
            return _privateCancelVisibleProperty;
        }
    }
    public bool CancelVisible
    {
        get {  return CancelVisibleProperty.GetValue(); }
        set {  CancelVisibleProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privateCountrySensitiveVisibleProperty = new Property<bool>();
    public Property<bool> CountrySensitiveVisibleProperty
    {
        get
        {
            return _privateCountrySensitiveVisibleProperty;
        }
    }
    
    public bool CountrySensitiveVisible
    {
        get {  return CountrySensitiveVisibleProperty.GetValue(); }
        set {  CountrySensitiveVisibleProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateVipPromoProperty = new Property<string>();
    public Property<string> VipPromoProperty
    {
        get
        {
            return _privateVipPromoProperty;
        }
    }
    
    public string VipPromo
    {
        get {  return VipPromoProperty.GetValue(); }
        set {  VipPromoProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty
    {
        get
        {
            return _privateVisibleProperty;
        }
    }

    public bool Visible
    {
        get {  return VisibleProperty.GetValue(); }
        set { 
            // Any pending hide timer is disposed first, so a show that comes within 200 ms of a
            // hide is not undone when the old timer fires. Showing sets the value at once. Hiding
            // starts the out animation and sets the value to false only after 200 ms, so
            // visibleProperty_OnChange and bound views see the hidden state late. Animator must be
            // assigned before Visible is set.
            _animDisposable.Dispose();
            
            if(value == true) {
                VisibleProperty.SetValue(true, false);
                Animator.SetBool("out", false);
                Animator.SetBool("in", true);
            }
            else 
            {
                Animator.SetBool("in", false);
                Animator.SetBool("out", true);

                _animDisposable = Observable.Timer(TimeSpan.FromMilliseconds(200))
                .Subscribe(_ => 
                {
                    VisibleProperty.SetValue(false, false);
                });
            }
         }
    }

    private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
    public Property<Animator> AnimatorProperty
    {
        get
        {
            return _privateAnimatorProperty;
        }
    }
    
    public Animator Animator
    {
        get {  return AnimatorProperty.GetValue(); }
        set {  AnimatorProperty.SetValue(value, false); }
    }

    #pragma warning restore
    #endregion

    /// <summary>
    /// Detaches the four handlers attached in the constructor and disposes any pending hide timer,
    /// so the timer cannot fire after disposal.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= visibleProperty_OnChange;
        NameProperty.OnChange -= nameProperty_OnChange;

        _userNamePurchaser.OnUserRegisterSuccessfull -= userNamePurchaser_OnUserRegisterSuccessfull;
        _userNamePurchaser.OnRegisterFailed -= OnRegisterFailed;

        _animDisposable.Dispose();
    }
}
