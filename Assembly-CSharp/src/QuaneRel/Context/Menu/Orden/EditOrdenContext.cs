/*
 * Drives the screen for creating or editing a clan: it holds bindable properties for name, join
 * status, badge and labels, checks the entered name and sends the result to the guild service.
 * Setting Visible to true refills the fields, either from the current guild or with defaults for a
 * new one. Confirm runs a chain: name checks, then a gold purchase popup when a new clan can't be
 * paid for, then a clan-name purchase unless the name is free or unchanged, then CreateOrAlter,
 * and SaveBadge once the server accepts. Initialize hooks the badge, guild-leave and tutorial
 * events after injection, and Dispose unhooks them.
 */
using System;
using DG.Tweening;
using EZData;
using QuaneRel.Context.Menu.Orden;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.InGame;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;
using QuaneRel.Profiles.Orden;
using QuaneRel.Shared;
using QuaneRel.Utils;
using Newtonsoft.Json;
using Ninject;
using SimpleLogger;
using Tutorial;
using Tutorial.EventSystem;
using UnityClient;
using UnityClient.Common;
using UnityClient.Store.Purchasers;
using UnityClient.UI;
using UnityEngine;
using UnityEngine.UI;
using Debug = SimpleLogger.Logger;
using Orden = QuaneRel.Context.Menu.Orden;
using Random = UnityEngine.Random;
using UniRx;
using BadgeContext = QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges.BadgeContext;

namespace QuaneRel.Context.Menu.Orden
{
    /// <summary>
    /// Besides being a bindable EZData context, it is the ICommand handed to the gold purchase
    /// popup, and Do is that command's entry point.
    /// </summary>
    public class EditOrdenContext : EZData.Context, IInitializable, ITutorialEventObservable, ICommand, IDisposable
    {
        /// <summary>
        /// The injected properties are assigned only after the constructor returns, which is why
        /// every subscription that touches them is made in Initialize rather than in the
        /// constructor.
        /// </summary>
        [Inject]
        public DialogPopup DialogPopup { get; set; }

        [Inject] public StatContext StatContext { get; set; }

        [Inject]
        public OrdenEventManager OrdenEventManager { get; set; }

        [Inject] public FrictionlessPurchasePopup FrictionlessPurchasePopup { get; set; }

        [Inject] public BadgeScreenContext BadgeScreen { get; set; }
        [Inject] public IWindowsHandler WindowsHandler { get; set; }

        /// <summary>
        /// Number of values in the JoinStatus enum, counted once in the constructor.
        /// </summary>
        private readonly int _statusCount;

        private readonly INetworkManager _networkManager;
        private string _namePrice;
        /// <summary>
        /// Join status sent to the server by CreateOrAlter. It holds the enum's default value until
        /// OnAnyone, OnWithApproval or OnWithInvite assigns it, and UpdateData does not change it.
        /// </summary>
        private JoinStatus _joinStatus;
        private InputField _input;
        private BadgeDeserializer _badgeDeserializer = new BadgeDeserializer();
        private BadgeSerializer _badgeSerializer = new BadgeSerializer();

        /// <summary>
        /// Backs the TutorialEvent stream required by ITutorialEventObservable.
        /// </summary>
        private readonly Subject<TutorialEventInfo> _tutorialEvent = new Subject<TutorialEventInfo>();
        public Subject<TutorialEventInfo> TutorialEvent => _tutorialEvent;

        /// <summary>
        /// Each bindable value follows the same pattern: a private Property&lt;T&gt; exposed for UI
        /// binding, plus a plain accessor that goes through GetValue and SetValue. Assigning the
        /// plain accessor therefore fires that property's OnChange.
        /// </summary>
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// Set on each show to whether the player's level reaches GuildCreatorMinPlayerLevel.
        /// OnShow later reports it.
        /// </summary>
        private readonly Property<bool> _privateEditAllowedProperty = new Property<bool>();
        public Property<bool> EditAllowedProperty
        {
            get { return _privateEditAllowedProperty; }
        }
        public bool EditAllowed
        {
            get { return EditAllowedProperty.GetValue(); }
            set { EditAllowedProperty.SetValue(value); }
        }

        /// <summary>
        /// Copied from static data in Initialize and compared with the player's level in
        /// HandleShow.
        /// </summary>
        private readonly Property<int> _privateGuildCreatorMinPlayerLevelProperty = new Property<int>();
        public Property<int> GuildCreatorMinPlayerLevelProperty
        {
            get { return _privateGuildCreatorMinPlayerLevelProperty; }
        }
        public int GuildCreatorMinPlayerLevel
        {
            get { return GuildCreatorMinPlayerLevelProperty.GetValue(); }
            set { GuildCreatorMinPlayerLevelProperty.SetValue(value); }
        }

        /// <summary>
        /// The badge sits in a VariableContext so that bindings follow it when InitOrdenBadge puts
        /// in a different BadgeContext object.
        /// </summary>
        public readonly VariableContext<BadgeContext> OrdenBadgeEzVariableContext = new VariableContext<BadgeContext>(null);
        [Inject]
        public BadgeContext OrdenBadge
        {
            get
            {
                return OrdenBadgeEzVariableContext.Value;
            }
            set
            {
                OrdenBadgeEzVariableContext.Value = value;
            }
        }

        /// <summary>
        /// Display string for the join status. New-clan and button paths write the enum name in
        /// lower case. For an existing guild, UpdateData writes the guild's Status.ToString()
        /// unchanged.
        /// </summary>
        private readonly Property<string> _privateJoinStatusProperty = new Property<string>();
        public Property<string> JoinStatusProperty
        {
            get { return _privateJoinStatusProperty; }
        }
        public string JoinStatus
        {
            get { return JoinStatusProperty.GetValue(); }
            set { JoinStatusProperty.SetValue(value); }
        }

        private readonly Property<string> _privateEditCreateLabelProperty = new Property<string>();
        public Property<string> EditCreateLabelProperty
        {
            get { return _privateEditCreateLabelProperty; }
        }
        public string EditCreateLabel
        {
            get { return EditCreateLabelProperty.GetValue(); }
            set { EditCreateLabelProperty.SetValue(value); }
        }

        private readonly Property<string> _privateNameProperty = new Property<string>();
        public Property<string> NameProperty
        {
            get { return _privateNameProperty; }
        }
        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }

        private readonly Property<string> _privateNameErrorProperty = new Property<string>();
        public Property<string> NameErrorProperty
        {
            get { return _privateNameErrorProperty; }
        }
        public string NameError
        {
            get { return NameErrorProperty.GetValue(); }
            set { NameErrorProperty.SetValue(value); }
        }

        /// <summary>
        /// True only while the player is not in a guild. It picks the gold check in Confirm and the
        /// enter-guild notification after a badge is saved.
        /// </summary>
        private readonly Property<bool> _privateNewOrdenProperty = new Property<bool>();
        public Property<bool> NewOrdenProperty
        {
            get { return _privateNewOrdenProperty; }
        }
        public bool NewOrden
        {
            get { return NewOrdenProperty.GetValue(); }
            set { NewOrdenProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateCountrySensitiveVisibleProperty = new Property<bool>();
        public Property<bool> CountrySensitiveVisibleProperty
        {
            get { return _privateCountrySensitiveVisibleProperty; }
        }
        public bool CountrySensitiveVisible
        {
            get { return CountrySensitiveVisibleProperty.GetValue(); }
            set { CountrySensitiveVisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// Created with an element up front so that Initialize has an OnActivated event to
        /// subscribe FocusOnInput to.
        /// </summary>
        private readonly Property<TipInteractableElement> _privateInteractableCreateOrdenProperty = new Property<TipInteractableElement>(new TipInteractableElement());
        public Property<TipInteractableElement> InteractableCreateOrdenProperty
        {
            get { return _privateInteractableCreateOrdenProperty; }
        }
        public TipInteractableElement InteractableCreateOrden
        {
            get { return InteractableCreateOrdenProperty.GetValue(); }
            set { InteractableCreateOrdenProperty.SetValue(value); }
        }

        private readonly Property<int> _privateGemPriceProperty = new Property<int>(); 
        public Property<int> GemPriceProperty
        {
            get { return _privateGemPriceProperty; }
        }
        public int GemPrice
        {
            get { return GemPriceProperty.GetValue(); }
            set { GemPriceProperty.SetValue(value); }
        }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Its success and failure events are subscribed in the constructor, so a name purchase can
        /// finish at any later time and call CreateOrAlter.
        /// </summary>
        private readonly ClanNamePurchaser _clanNamePurchaser;

        public EditOrdenContext(INetworkManager networkManager, ClanNamePurchaser clanNamePurchaser)
        {
            _networkManager = networkManager;

            _clanNamePurchaser = clanNamePurchaser;
            // Constructor-time subscriptions need only constructor arguments and the object's own
            // properties, unlike the ones made in Initialize.
            _clanNamePurchaser.OnChangeSuccess += new Action(On_NamePurchase_Success);
            _clanNamePurchaser.OnChangeFailed +=
                new Action<ClanNamePurchaser.ChangeClanNameErrorCode>(On_NamePurchase_Failed);

            _statusCount = Enum.GetValues(typeof (JoinStatus)).Length;

            VisibleProperty.OnChange += visibleProperty_OnChange;
            NameProperty.OnChange += nameProperty_OnChange;
        }

        /// <summary>
        /// Raised 15 update frames after a show, carrying EditAllowed.
        /// </summary>
        public event Action<bool> OnShow;

        /// <summary>
        /// Reacts only when the screen becomes visible. Hiding it does nothing here.
        /// </summary>
        private void visibleProperty_OnChange()
        {
            if (Visible)
            {
                FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Edit_profile_clan);

                HandleShow();
            }
        }

        /// <summary>
        /// Clears a stale error as soon as the name changes. Confirm sets its errors after it
        /// reassigns Name, so this handler does not wipe them.
        /// </summary>
        private void nameProperty_OnChange()
        {
            if (!string.IsNullOrEmpty(NameError))
                NameError = string.Empty;
        }

        #region IInitializeable Members

        /// <summary>
        /// Must run after injection, because BadgeScreen, InteractableCreateOrden and OrdenBadge
        /// are only available then.
        /// </summary>
        public void Initialize()
        {
            GuildCreatorMinPlayerLevel = _networkManager.Client.StaticData.GuildCreatorMinPlayerLevel;

            BadgeScreen.SelectBadge.OnBadgeChosen += OnBadgeChosen;

            _networkManager.Client.MasterService.GuildService.OnLeavedGuild += OnLeavedGuild;
            InteractableCreateOrden.OnActivated += new Action(FocusOnInput);
            InitOrdenBadge();
            InitNamePrice();
        }

        /// <summary>
        /// Outside a guild it uses the shared CustomBadgeContext.Custom. Inside one it builds the
        /// badge from the current guild data. It runs again on every show and after leaving a
        /// guild.
        /// </summary>
        private void InitOrdenBadge()
        {
            OrdenBadge = !_networkManager.Client.MasterService.GuildService.InGuild ? CustomBadgeContext.Custom : BadgeUtils.Instance.GetCustomBadgeContext(_networkManager.Client.MasterService.GuildService.Guild, _networkManager);
        }

        /// <summary>
        /// Builds the price text as currency symbol followed by amount, for example symbol "€" and
        /// price 4.99 give "€4.99". A missing part falls back to "$" or "??.??", and a missing
        /// product gives "$??.??".
        /// </summary>
        private void InitNamePrice()
        {
            if (_clanNamePurchaser.ClanNameProduct != null)
            {
                var price = _clanNamePurchaser.ClanNameProduct.Price.ToString();
                var symb = _clanNamePurchaser.ClanNameProduct.CurrencySymbol;
                if (string.IsNullOrEmpty(price))
                    price = "??.??";
                if (string.IsNullOrEmpty(symb))
                    symb = "$";
                _namePrice = symb + price;
            }
            else
            {
                _namePrice = "$??.??";
                Debug.Log("ClanNameProduct is NULL");
            }
        }

        /// <summary>
        /// Order matters: UpdateData sets NewOrden and the name before the badge is rebuilt, and
        /// EditAllowed is computed before the delayed OnShow reads it.
        /// </summary>
        private void HandleShow()
        {
            UpdateData();
            InitOrdenBadge();

            NameError = string.Empty;
            EditAllowed = _networkManager.Client != null &&
                          _networkManager.Client.User.DbEntity.Level >= GuildCreatorMinPlayerLevel;

            // The delay of 15 update frames runs before OnShow listeners are told, and the value
            // passed is EditAllowed as it stands when the timer fires.
            Observable.TimerFrame(15, FrameCountType.Update).Subscribe(_ =>
                                                                                       {
                                                                                           if (OnShow != null)
                                                                                                   OnShow.Invoke(EditAllowed);
                                                                                       });
        }

        /// <summary>
        /// Fills the visible fields from the guild service. In a guild it shows the current name
        /// and a save label. Otherwise it clears the name, shows a create label and sets the gem
        /// price to a fixed 5.
        /// </summary>
        private void UpdateData()
        {
            if (_networkManager.Client.MasterService.GuildService.InGuild)
            {
                JoinStatus = _networkManager.Client.MasterService.GuildService.Guild.Status.ToString();
                Name = _networkManager.Client.MasterService.GuildService.Guild.Name;

                EditCreateLabel = Language.Get("ORDEN_EDIT_SAVE");
                NewOrden = false;
                CountrySensitiveVisible = false;
            }
            else
            {
                JoinStatus = _joinStatus.ToString().ToLower();
                Name = string.Empty;

                EditCreateLabel = Language.Get("ORDEN_EDIT_CREATE");
                NewOrden = true;

                // The stored preference is only logged. CountrySensitiveVisible is set to true
                // whatever it holds.
                var searchType = PlayerPrefs.GetString("CountryIsRealNameSensitive");
                UnityEngine.Debug.Log("EditOrdenContext -> ShowPopup: CountryIsRealNameSensitive" + searchType);
                CountrySensitiveVisible = true;

                GemPrice = 5;
            }
        }

        /// <summary>
        /// After leaving a guild, InGuild is false, so this switches the badge back to the custom
        /// one.
        /// </summary>
        private void OnLeavedGuild(PublishedInfo info)
        {
            InitOrdenBadge();
        }

        /// <summary>
        /// Analytics is logged first. The chosen preset is then applied through BadgeContext.Copy
        /// with the existing OrdenBadge, so the property's reference itself is not replaced.
        /// </summary>
        private void OnBadgeChosen(PresetBadgeContext badgeContext)
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Edit_profile_clan, "emblem_clan_change");
            BadgeContext.Copy(OrdenBadge, badgeContext);
            Debug.Log("OrdenBadge.Base.Frame.name = " + OrdenBadge.Base.Frame.name);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Step one of the save chain. A failed check sets NameError and returns before anything is
        /// sent to the network.
        /// </summary>
        public void Confirm()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("create_clan");

            // Trimming comes before the length check, so "  ab  " becomes "ab", has length 2 and
            // is rejected. A null name counts as empty.
            Name = Name == null ? string.Empty : Name.Trim();

            if (Name.Length < 3)
            {
                NameError = Language.Get("ORDEN_EDIT_NAME_THREE_CHAR_NEEDED");
                return;
            }
            else if (!ProfanityScript.Instance.Check(Name))
            {
                NameError = Language.Get("ORDEN_EDIT_NAME_IS_TOO_OBSCENE");
                return;
            }

            NameError = string.Empty;

            // Only a new clan is checked against GuildCreationGoldPrice. Editing an existing clan
            // goes straight to the name step.
            if (NewOrden &&
                _networkManager.Client.User.DbEntity.Gold <
                    _networkManager.Client.StaticData.GuildCreationGoldPrice)
            {
                InvokeGemsPurchase();
            }
            else
            {
                InvokeNamePurchase();
            }

        }

        /// <summary>
        /// Opens the popup for the missing gold with this object as the command. The popup can then
        /// resume the chain through Do.
        /// </summary>
        private void InvokeGemsPurchase()
        {
            const string header = "CREATE_CLAN_GOLD";
            const string desc   = "CREATE_CLAN_GOLD_DESC";

            FrictionlessPurchasePopup.Show(Language.Get(header), Language.Get(desc), this, InGame.Currency.Gold,
                _networkManager.Client.StaticData.GuildCreationGoldPrice);
        }

        /// <summary>
        /// ICommand entry: it resumes at the name step and skips the validation and gold check in
        /// Confirm.
        /// </summary>
        public void Do()
        {
            InvokeNamePurchase();
        }

        /// <summary>
        /// No purchase is needed when a free rename is available or the name equals the current
        /// guild name. Otherwise the purchaser is asked, and its events continue the chain.
        /// </summary>
        private void InvokeNamePurchase()
        {
            if (_clanNamePurchaser.HasFreeClanName || Name.Equals(_networkManager.Client.MasterService.GuildService.Guild.Name))
            {
                CreateOrAlter();
            }
            else
            {
                _clanNamePurchaser.PurchaseClanName(Name);
            }
        }

        private void On_NamePurchase_Success()
        {
            CreateOrAlter();
        }

        /// <summary>
        /// The green button resets Name to the current guild name and saves with it. Returning true
        /// from the click delegate is passed back to DialogPopup.
        /// </summary>
        private void On_NamePurchase_Failed(ClanNamePurchaser.ChangeClanNameErrorCode error)
        {
            DialogPopup.ClickDelegate delegateA = () => {
                Name = _networkManager.Client.MasterService.GuildService.Guild.Name;
                CreateOrAlter();
                return true;
            };

            DialogPopup.Init(delegateA, null, DialogPopup.ButtonColor.GREEN);
            DialogPopup.Show(Language.Get("ORDEN_EDIT_NAME_PURCHASE_FAILED"), false);
        }

        /// <summary>
        /// The loading indicator is turned on here. On success it stays on until SaveBadge's reply,
        /// and on failure it is turned off before the name-taken dialog.
        /// </summary>
        private void CreateOrAlter()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("save");

            LoadingManager.singleton.SetLoading(true);
            // The server call gets _joinStatus and Name together with fixed values for its other
            // arguments.
            _networkManager.Client.MasterService.GuildService.Admin.CreateOrAlter(string.Empty, "xx", string.Empty, _joinStatus, Name)
                           .OnReceived +=
                (IOperationResult<GuildCreateOrAlterResponse> result) =>
                {
                    if (result.HasResult && result.Result.Success)
                    {
                        Debug.Log("Clan is ready");

                        SaveBadge();
                    }
                    else
                    {
                        LoadingManager.singleton.SetLoading(false);
                        DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                        DialogPopup.Show(Language.Get("ORDEN_EDIT_CLAN_NAME_ALREADY_TAKEN"), true);
                    }
                };
        }

        /// <summary>
        /// Sends one of two badge forms. A badge without Info is serialized to a code, and a badge
        /// with Info sends that Info. Both replies are handled the same way, except for the error
        /// tag: E4402 for the custom path and E4403 for the Info path.
        /// </summary>
        private void SaveBadge()
        {
            if (OrdenBadge.Info == null)
            {
                var badgeCode = _badgeSerializer.Serialize(OrdenBadge.Badge);
                LoadingManager.singleton.SetInfo(Language.Get("LOADING_INFO_UPDATING"));
                _networkManager.Client.MasterService.GuildService.Admin.SetBadge(badgeCode).OnReceived +=
                    res =>
                    {
                        if (res.HasResult && res.Result)
                        {
                            // Refreshes the clan view so that the new badge image shows.
                            StatContext.ShowOrden(); // updates badge image

                            // Only a newly created clan publishes the guild on
                            // Admin_EnterGuildResponse.
                            if (NewOrden)
                            {
                                OrdenEventManager.Admin_EnterGuildResponse.OnNext(
                                    _networkManager.Client.MasterService.GuildService.Guild);
                            }

                            LoadingManager.singleton.SetLoading(false);
                            Debug.Log("Save custom badge");
                        }
                        else
                        {
                            DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                            DialogPopup.Show(string.Format(Language.Get("COMMON_TRANSACTION_ERROR"), "(E4402)"));
                            Debug.Log(Debug.Level.Error,
                                      "Cannot save badge for guild " +
                                      _networkManager.Client.MasterService.GuildService.Guild.Name + " (E4402)");
                        }
                    };
            }
            else
            {
                LoadingManager.singleton.SetInfo(Language.Get("LOADING_INFO_UPDATING"));
                _networkManager.Client.MasterService.GuildService.Admin.SetBadge(OrdenBadge.Info).OnReceived +=
                    res =>
                    {
                        if (res.HasResult && res.Result)
                        {
                            StatContext.ShowOrden(); // updates badge image

                            if (NewOrden)
                            {
                                OrdenEventManager.Admin_EnterGuildResponse.OnNext(
                                    _networkManager.Client.MasterService.GuildService.Guild);
                            }

                            LoadingManager.singleton.SetLoading(false);
                            Debug.Log("Save badge, id = " + OrdenBadge.Info.Id);
                        }
                        else
                        {
                            DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                            DialogPopup.Show(string.Format(Language.Get("COMMON_TRANSACTION_ERROR"), "(E4403)"));
                            Debug.Log(Debug.Level.Error,
                                      "Cannot save badge for guild " +
                                      _networkManager.Client.MasterService.GuildService.Guild.Name + " (E4403)");
                        }
                    };
            }
        }

        /// <summary>
        /// Leaves without saving: analytics is logged and the clan view is shown again.
        /// </summary>
        public void Cancel()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("cancel");

            StatContext.ShowOrden();
        }

        /// <summary>
        /// Each join-status handler keeps the enum for the server and a lower-cased name for
        /// display, for example WithApproval gives "withapproval".
        /// </summary>
        public void OnAnyone()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("permission_clan_anyone");

            _joinStatus = QuaneRel.Db.Model.Entities.Guild.JoinStatus.Anyone;
            JoinStatus = _joinStatus.ToString().ToLower();
        }

        public void OnWithApproval()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("permission_clan_approval");

            _joinStatus = QuaneRel.Db.Model.Entities.Guild.JoinStatus.WithApproval;
            JoinStatus = _joinStatus.ToString().ToLower();
        }

        public void OnWithInvite()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("permission_clan_invite");

            _joinStatus = QuaneRel.Db.Model.Entities.Guild.JoinStatus.WithInvite;
            JoinStatus = _joinStatus.ToString().ToLower();
        }

        /// <summary>
        /// Opens the emblem window. The choice made there comes back through OnBadgeChosen.
        /// </summary>
        public void ChooseBadge()
        {
            WindowsHandler.ShowWindowByName(WindowType.CreateEmblem);
        }

        #endregion

        /// <summary>
        /// Runs when the tutorial's create-clan element activates. Any pending timer is dropped
        /// first, so repeated activations leave only one delay pending.
        /// </summary>
        private void FocusOnInput()
        {
            _focusDisposable.Dispose();
            // After 30 update frames it looks up the "#ClanInput" GameObject, selects its
            // InputField and adds a listener that hides a visible tutorial tip once the text is
            // not empty.
            _focusDisposable = Observable.TimerFrame(30, FrameCountType.Update).Subscribe(_ =>
                {
                    _input = GameObject.Find("#ClanInput").GetComponent<InputField>();
                    Selectable selectable = _input;
                    selectable.Select();
                    _input.onValueChanged.AddListener(text =>
                    {
                        if (!String.IsNullOrEmpty(_input.text))
                        {
                            if (TutorialTip.Instance.Visible)
                            {
                                TutorialTip.Instance.DeactivateCurrentInteractableElement();
                                TutorialTip.Instance.Visible = false;
                            }
                        }
                    });
                    // Disposes its own subscription after the single run.
                    _focusDisposable.Dispose();
                });
        }

        /// <summary>
        /// Starts as Disposable.Empty, so the first Dispose in FocusOnInput or Dispose does
        /// nothing.
        /// </summary>
        private IDisposable _focusDisposable = Disposable.Empty;

        /// <summary>
        /// Undoes the subscriptions made in the constructor and Initialize, and removes all
        /// listeners from the input field found by FocusOnInput.
        /// </summary>
        public void Dispose()
        {
            if (_input != null)
                _input.onValueChanged.RemoveAllListeners();
            VisibleProperty.OnChange -= visibleProperty_OnChange;
            NameProperty.OnChange -= nameProperty_OnChange;
            BadgeScreen.SelectBadge.OnBadgeChosen -= OnBadgeChosen;

            _networkManager.Client.MasterService.GuildService.OnLeavedGuild -= OnLeavedGuild;
            _clanNamePurchaser.OnChangeSuccess -= On_NamePurchase_Success;
            _clanNamePurchaser.OnChangeFailed -= On_NamePurchase_Failed;
            // A new Action built over the same instance method compares equal to the one added in
            // Initialize, so this removal matches it.
            InteractableCreateOrden.OnActivated -= new Action(FocusOnInput);
            _focusDisposable.Dispose();
        }
    }
}
