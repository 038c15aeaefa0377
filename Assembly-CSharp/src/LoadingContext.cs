/*
 * Data context for the loading screen. It holds bindable info text, progress, splash texture, tips
 * and visibility flags, plus the injected connection-lost context, dialog popup and Facebook login
 * popup. Setting LoadingProgress pushes the value to both sliders, so the view has to assign
 * ProgressBar and PlaytagonProgressBar first. Support writes a mail to support, taking the server
 * account when the client has joined and the GameCenter or device identity otherwise.
 */
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Socials;
using Ninject;
using UnityEngine;
using UnityEngine.UI;

public class LoadingContext : EZData.Context
{
    /// <summary>
    /// Backing storage for the injected popup properties below; each starts with a null value until
    /// injection assigns it.
    /// </summary>
    public readonly EZData.VariableContext<LoadingConnectionLostContext> ConnectionPopupEzVariableContext = new EZData.VariableContext<LoadingConnectionLostContext>(null);
    public readonly EZData.VariableContext<DialogPopup> DialogPopupEzVariableContext = new EZData.VariableContext<DialogPopup>(null);
    public readonly EZData.VariableContext<FBLoginPopup> FBLoginPopupEzVariableContext = new EZData.VariableContext<FBLoginPopup>(null);
    
    private readonly EZData.Property<string> _privateInfoProperty = new EZData.Property<string>();
    private readonly EZData.Property<int> _privateLoadingProgressProperty = new EZData.Property<int>();
    private readonly EZData.Property<bool> _privateBattleReadyProperty = new EZData.Property<bool>();
    private readonly EZData.Property<Texture2D> _privateSplashProperty = new EZData.Property<Texture2D>();
    private readonly EZData.Property<bool> _privateTipsVisibleProperty = new EZData.Property<bool>();
    private readonly EZData.Property<bool> _privateTutorHUDVisibleProperty = new EZData.Property<bool>();
    private readonly EZData.Property<string> _privateTipsProperty = new EZData.Property<string>();
    private readonly EZData.Property<bool> _privatePlaytagonVisibleProperty = new EZData.Property<bool>();
    private readonly EZData.Property<bool> _privateBundleSliderVisibleProperty = new EZData.Property<bool>();
    /// <summary>
    /// GardatixVisible starts true and SupportBtnVisible starts false through their constructor
    /// arguments; the other properties are created without an initial value.
    /// </summary>
    private readonly EZData.Property<bool> _privateGardatixVisibleProperty = new EZData.Property<bool>(true);

    private readonly EZData.Property<bool> _privateSupportBtnVisibleProperty = new EZData.Property<bool>(false);
    private readonly GCManager _gcManager;

    /// <summary>
    /// The GCManager is kept only for Support, which uses it when the client has not joined.
    /// </summary>
    public LoadingContext(GCManager gcManager)
    {
        _gcManager = gcManager;
    }
    
    public EZData.Property<string> InfoProperty
    {
        get { return _privateInfoProperty; }
    }

    public string Info
    {
        get { return InfoProperty.GetValue(); }
        set { InfoProperty.SetValue(value, false); }
    }

    /// <summary>
    /// Write-only from outside; read only by the LoadingProgress setter.
    /// </summary>
    public Slider ProgressBar { private get; set; }
    
    public Slider PlaytagonProgressBar { private get; set; }

    public EZData.Property<int> LoadingProgressProperty
    {
        get { return _privateLoadingProgressProperty; }
    }

    public int LoadingProgress
    {
        get { return LoadingProgressProperty.GetValue(); }
        // The property is updated before either slider. If a slider is unassigned, the setter
        // throws after the bound value has already changed. Example: setting 40 stores 40 in the
        // property and then sets both sliders' value to 40.
        set
        {
            LoadingProgressProperty.SetValue(value, false);
            ProgressBar.value = value;
            PlaytagonProgressBar.value = value;
        }
    }

    public EZData.Property<bool> BattleReadyProperty
    {
        get { return _privateBattleReadyProperty; }
    }

    public bool BattleReady
    {
        get { return BattleReadyProperty.GetValue(); }
        set { BattleReadyProperty.SetValue(value, false); }
    }

    public EZData.Property<Texture2D> SplashProperty
    {
        get { return _privateSplashProperty; }
    }

    public Texture2D Splash
    {
        get { return SplashProperty.GetValue(); }
        set { SplashProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> TipsVisibleProperty
    {
        get { return _privateTipsVisibleProperty; }
    }

    public bool TipsVisible
    {
        get { return TipsVisibleProperty.GetValue(); }
        set { TipsVisibleProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> TutorHUDVisibleProperty
    {
        get { return _privateTutorHUDVisibleProperty; }
    }

    public bool TutorHUDVisible
    {
        get { return TutorHUDVisibleProperty.GetValue(); }
        set { TutorHUDVisibleProperty.SetValue(value, false); }
    }
    
    public EZData.Property<string> TipsProperty
    {
        get { return _privateTipsProperty; }
    }

    public string Tips
    {
        get { return TipsProperty.GetValue(); }
        set { TipsProperty.SetValue(value, false); }
    }
    
    public EZData.Property<bool> PlaytagonVisibleProperty
    {
        get { return _privatePlaytagonVisibleProperty; }
    }

    public bool PlaytagonVisible
    {
        get { return PlaytagonVisibleProperty.GetValue(); }
        set { PlaytagonVisibleProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> BundleSliderVisibleProperty
    {
        get { return _privateBundleSliderVisibleProperty; }
    }

    public bool BundleSliderVisible
    {
        get { return BundleSliderVisibleProperty.GetValue(); }
        set { BundleSliderVisibleProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> GardatixVisibleProperty
    {
        get { return _privateGardatixVisibleProperty; }
    }

    public bool GardatixVisible
    {
        get { return GardatixVisibleProperty.GetValue(); }
        set { GardatixVisibleProperty.SetValue(value, false); }
    }

    [Inject]
    public LoadingConnectionLostContext ConnectionPopup
    {
        get { return ConnectionPopupEzVariableContext.Value; }
        set { ConnectionPopupEzVariableContext.Value = value; }
    }

    [Inject]
    public DialogPopup DialogPopup
    {
        get { return DialogPopupEzVariableContext.Value; }
        set { DialogPopupEzVariableContext.Value = value; }
    }

    [Inject]
    public FBLoginPopup FBLoginPopup
    {
        get { return FBLoginPopupEzVariableContext.Value; }
        set { FBLoginPopupEzVariableContext.Value = value; }
    }


    /// <summary>
    /// Held as a plain auto-property with no variable context, unlike the three popups above.
    /// </summary>
    [Inject]
    public Assets.Scripts.Contexts.MenuContext.Popup.PopupQueue PopupQueue { get; set; }
    
    public EZData.Property<bool> SupportBtnVisibleProperty
    {
        get { return _privateSupportBtnVisibleProperty; }
    }

    public bool SupportBtnVisible
    {
        get { return SupportBtnVisibleProperty.GetValue();
        }
        set { SupportBtnVisibleProperty.SetValue(value, false); }
    }

    public void Support()
    {
        // These empty values are always replaced by one of the two branches below.
        string supportId = string.Empty;
        string supportNickName = string.Empty;

        // Only the Joined state uses the server's database id and nickname. In any other state, an
        // authenticated GCManager supplies its GameCenter id and user name. Otherwise the device
        // identity is used, e.g. supportId becomes "Device id: " followed by
        // SystemInfo.deviceUniqueIdentifier.
        if (NetworkManager.Instance.Client.State == ClientState.Joined)
        {
            supportId = NetworkManager.Instance.Client.User.DbEntity.Id.ToString();
            supportNickName = NetworkManager.Instance.Client.User.DbEntity.Nickname;
        }
        else
        {
            supportId = !_gcManager.Authenticated ? "Device id: " + SystemInfo.deviceUniqueIdentifier : _gcManager.GameCenterID;
            supportNickName = !_gcManager.Authenticated ? "Device name: " + SystemInfo.deviceName : _gcManager.UserName;
        }
        // Subject and body are fixed, whichever identity was chosen.
        MailController.MailToSupport(supportId,supportNickName , "Connection error", "Hello! \n Would you, please, help me? I couldn't start battle.");
    }
}
