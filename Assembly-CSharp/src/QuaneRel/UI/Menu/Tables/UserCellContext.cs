/*
 * Turns one UserCellData into bindable properties for a table row and handles clicks on that row.
 * SetData copies and formats each field. It can also start two asynchronous lookups: the guild
 * name and badge, and the player's photo. Both callbacks compare a captured copy of _dataVersion
 * with the current one, so a reply that arrives after the cell has been given another player is
 * dropped. Clicks go through ShowPopup or ControlButton. The row is marked Selected while the
 * actions popup is visible, and Unselect clears the mark once the popup hides. Dispose drops the
 * click delegate.
 */
using System;
using EZData;
using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.UI.Menu.Leagues;
using static QuaneRel.UI.Menu.Leagues.LeagueProgress;
using QuaneRel.Utils;
using UnityClient;
using UnityEngine;

namespace QuaneRel.UI.Menu.Tables
{
    /// <summary>
    /// Context class for user cell
    /// </summary>
    public class UserCellContext : LineListItemContext, IDisposable
    {
        /// <summary>
        /// The handler receives the cell itself, so it can read Data and change the cell's
        /// properties.
        /// </summary>
        public delegate void ActionDelegate(UserCellContext cell);
        
        /// <summary>
        /// Stays null until the first SetData call. Data returns this reference unchanged.
        /// </summary>
        private UserCellData _data;
        /// <summary>
        /// Incremented on every SetData. Asynchronous callbacks capture it and apply their result
        /// only while it still matches, so late replies for an earlier player are ignored.
        /// </summary>
        private int _dataVersion;
        private ActionDelegate _action;
        /// <summary>
        /// Null when the delegate-only constructor is used. ShowPopup then falls back to invoking
        /// _action.
        /// </summary>
        private readonly ActionsPopup _actionsPopup;
        private readonly WindowEventManager _windowEventManager;
        private readonly INetworkManager _networkManager;
        
        /// <summary>
        /// Popup-capable constructor. Adult comes from the stored settings; when the user is under
        /// age, ResolveFBPhoto loads no photo and the binder hides the member status.
        /// </summary>
        public UserCellContext(ActionsPopup actionsPopup, WindowEventManager windowEventManager, ActionDelegate action = null)
        {
            _networkManager = NetworkManager.Instance;
            _windowEventManager = windowEventManager;
            _actionsPopup = actionsPopup;
            _action = action;
            Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;
        }

        /// <summary>
        /// Delegate-only constructor. With no popup and no window manager, both ShowPopup and
        /// ControlButton just invoke the delegate.
        /// </summary>
        public UserCellContext(ActionDelegate action)
        {
            _networkManager = NetworkManager.Instance;
            _windowEventManager = null;
            _actionsPopup = null;
            _action = action;
            Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;
        }
        
        /// <summary>
        /// This constructor sets only the network manager: popup and action stay null and Adult
        /// keeps its default false, so no avatar is loaded and the member status is hidden.
        /// </summary>
        [Obsolete("Dependencies need refactoring")]
        public UserCellContext(TableCellPopup tableCellPopup) { _networkManager = NetworkManager.Instance; }

        /// <summary>
        /// Exposes the data passed to the last SetData call, read by ShowPopup's "open profile"
        /// action at click time.
        /// </summary>
        public UserCellData Data { get { return _data; } }

        /// <summary>
        /// Application of data
        /// </summary>
        /// <param name="data"></param>
        public void SetData(UserCellData data)
        {
            // The version is bumped before any lookup starts below, so callbacks from the previous
            // SetData call fail their version check.
            _data = data;
            _dataVersion++;
           
            // rawData is dereferenced directly here and below, so data must come from the
            // UserCellData constructor that takes a PublishedInfo.
            PublishedInfo userInfo = _data.rawData;
            ID = userInfo.Id;
            IsLocal = _data.IsLocalItem;
            HighLighted = _data.HighLighted;
            // Stored as text. The binder hides the place label when this is exactly "0", the
            // default number.
            Number = _data.Number.ToString();
            // Reset to true on every call, whatever was set before.
            UseMetalPlaces = true;

            // Name
            Name = !string.IsNullOrEmpty(_data.Name) ? _data.Name : "?????";
            // May be empty. The binder then hides the signature and centres the name instead of
            // lifting it.
            Signature = data.Signature;
            
            // XP
            Xp = _data.Xp;
            // Xp goes through the formatting setter below, so the stored text has digit groups
            // separated by spaces.
            Rating = _data.Rating;

            // League
            League = new LeagueInfo(_data.rawData, _networkManager);

            
            // Emblem
            OrdenBadgeVisible = _data.rawData.GuildId != 0 && (_data.rawData.LoadedGuildBadgePresetInfoId != null || !string.IsNullOrEmpty(_data.rawData.LoadedGuildBadgeCustomData));
            // The badge context is built even when OrdenBadgeVisible is false. A later guild reply
            // may replace it.
            OrdenBadge = BadgeUtils.Instance.GetCustomBadgeContext(new GuildPublishedInfo() { BadgeCustomData = _data.rawData.LoadedGuildBadgeCustomData, GuildBadgePresetInfoId = data.rawData.LoadedGuildBadgePresetInfoId }, _networkManager);

            // FB photo
            HasFbIcon = false;
            // Called after the version bump so its callback is tied to this data. It resets
            // HasFbIcon again and returns early for non-adult users.
            ResolveFBPhoto();
            
            // Status
            Online = _data.Online;
            
            // Character
            UserXP = _data.UserXP;
            // Character fields are copied as-is. UserXP goes through a setter that caps the fill
            // at 1.
            Level = _data.Level;
            ClassIcon = _data.ClassIcon;
            ClassLevel = _data.ClassLevel;
            ClassXP = _data.ClassXP;
            ClassVisible = _data.ClassVisible;
            
            // Country flag
            Flag = !string.IsNullOrEmpty(_data.Flag) && !_data.Flag.ToLower().Contains("xx")
                    ? _data.Flag.ToLower()
                    : string.Empty;

            // Game status
            if (_data.MemberStatus_ != UserCellData.MemberStatus.Stranger)
            {
                // Enum names become display text by replacing underscores. For example,
                // Inner_Circle gives "Inner Circle" and Clan_Member gives "Clan Member".
                MemberStatus = _data.MemberStatus_.ToString().Replace('_', ' ');
            }
            else
            {
                // A GuildId of 0 is treated as "not in a guild", so a localized label is shown and
                // no request is made.
                if (userInfo.GuildId == 0)
                {
                    MemberStatus = Language.Get("USER_NOT_IN_CLAN");
                }
                else
                {
                    // The guild is requested whenever its name was not loaded or no badge data is
                    // available, even when a name is present.
                    if (string.IsNullOrEmpty(userInfo.LoadedGuildName) || !OrdenBadgeVisible)
                    {
                        // Cleared while the request is pending, so the previous player's status
                        // does not linger on the reused cell.
                        MemberStatus = string.Empty;
                        // Captured per request. The lambda compares it with _dataVersion when the
                        // reply arrives.
                        var guildVersion = _dataVersion;
                        NetworkManager.Instance.Client.MasterService.GuildService
                            .RetrieveGuildInfo(_data.rawData.GuildId)
                            .OnReceived += guild =>
                        {
                            // The reply is ignored if SetData has meanwhile loaded another player.
                            if (guild.HasResult && guildVersion == _dataVersion)
                            {
                                // An empty guild name falls back to the literal "??? clan".
                                MemberStatus = string.IsNullOrEmpty(guild.Result.Name) ? "??? clan" : guild.Result.Name;
                                // The badge is rebuilt from the guild reply, replacing the one
                                // built from the loaded preset or custom data.
                                OrdenBadge = BadgeUtils.Instance.GetCustomBadgeContext(guild.Result, _networkManager);
                                // Forced visible because the reply carried a guild result.
                                OrdenBadgeVisible = true;
                            }
                        };
                    }
                    else
                    {
                        // Name and badge are both already loaded, so no request is needed.
                        MemberStatus = _data.rawData.LoadedGuildName;
                    }

                }
                
            }

            // Pending relations (Invited or Requesting) are drawn at half opacity; every other
            // status gets 1.
            Opacity = _data.MemberStatus_ == UserCellData.MemberStatus.Invited ||
                              _data.MemberStatus_ == UserCellData.MemberStatus.Requesting
                ? 0.5f
                : 1;
        }
        
        /// <summary>
        /// The result is reported through HasFbIcon and FBIcon, whose OnChange events the binder
        /// uses to redraw the avatar. The callback may run immediately or later.
        /// </summary>
        private void ResolveFBPhoto()
        {
            HasFbIcon = false;
            // Under-age users get no photo lookup, and HasFbIcon stays false.
            if (!Adult)
            {
                return;
            }

            // Captured so the callback can tell whether SetData ran again before the photo
            // arrived.
            var photoVersion = _dataVersion;
            FacebookPhotosRepository.Instance.TryGetPhoto(_data.rawData.FacebookId, tex1 =>
            {
                // The photo belongs to an earlier player, so it is dropped.
                if (photoVersion != _dataVersion)
                {
                    return;
                }
                // A null texture leaves FBIcon unchanged but clears HasFbIcon. The binder shows
                // the photo only when both are set, so the old texture is not displayed.
                var hasIcon = tex1 != null;
                HasFbIcon = hasIcon;
                if (hasIcon)
                {
                    FBIcon = tex1;
                }
            });
        }

        /// <summary>
        /// Action when user's cell button is clicked
        /// </summary>
        public void ControlButton()
        {
            // After Dispose the delegate is null, so this does nothing.
            if (_action != null)
            {
                _action(this);
            }
        }

        /// <summary>
        /// Showing popup with actions
        /// </summary>
        public void ShowPopup()
        {
            if (_actionsPopup != null)
            {
                // The shared popup is emptied first, so buttons from earlier openings do not
                // accumulate.
                _actionsPopup.Clear();
                // Adds one profile action. Its callback reads Data when pressed, so it opens
                // whichever player the cell holds at that moment.
                _actionsPopup.AddButton(Language.Get("CELLINFO_124"),
                    "Open this user profile",
                    () =>
                    {
                        // Uses _windowEventManager, which is set only by the popup-capable
                        // constructor.
                        _windowEventManager.OpenActualUserProfileQuery.OnNext(Data.rawData);
                    });
                
                // Selected must be set before the subscription. Unselect clears it once the
                // popup's visibility changes to hidden.
                Selected = true;
                _actionsPopup.VisibleProperty.OnChange += Unselect;
                // Needs a RectTransform on BindedGameObject. The popup is placed centred on this
                // row.
                _actionsPopup.SetPosition(BindedGameObject.GetComponent<RectTransform>(), TextAnchor.MiddleCenter);
                _actionsPopup.ShowPopup();
            }
            else
            {
                // Without a popup, a click behaves like ControlButton.
                if (_action != null)
                {
                    _action(this);
                }
            }

        }

        /// <summary>
        /// Runs on every visibility change of the popup. Only a change to hidden unsubscribes and
        /// clears the selection.
        /// </summary>
        private void Unselect()
        {
            if (_actionsPopup != null)
            {
                // Changes to visible are ignored, so the row stays selected while the popup is
                // open.
                if (!_actionsPopup.Visible)
                {
                    _actionsPopup.VisibleProperty.OnChange -= Unselect;
                    Selected = false;
                }
            }
            else
            {
                Selected = false;
            }

        }

        #region IDisposable Members

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose()
        {
            // Only the delegate is released. After this, ControlButton and ShowPopup's fallback
            // path do nothing.
            _action = null;
        }

        #endregion


        #region Script properties

        /// <summary>
        /// Each bindable value below pairs a private Property with a plain accessor. Setting the
        /// accessor goes through the Property, and the binder subscribes to the OnChange of several
        /// of them.
        /// </summary>
        private readonly Property<bool> _privateHighLightedProperty = new Property<bool>();
        public Property<bool> HighLightedProperty { get { return _privateHighLightedProperty; } }
        public bool HighLighted
        {
            get { return HighLightedProperty.GetValue(); }
            set { HighLightedProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Copied from IsLocalItem. The binder uses it for the outline and background, unless
        /// HighLighted is set.
        /// </summary>
        private readonly Property<bool> _privateIsLocalProperty = new Property<bool>();
        public Property<bool> IsLocalProperty { get { return _privateIsLocalProperty; } }
        public bool IsLocal
        {
            get { return IsLocalProperty.GetValue(); }
            set { IsLocalProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Set by ShowPopup and cleared by Unselect. The binder listens to it to toggle the
        /// selection frame.
        /// </summary>
        private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
        public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }
        public bool Selected
        {
            get { return SelectedProperty.GetValue(); }
            set { SelectedProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Takes only 0.5 or 1 from SetData and drives the alpha of the user block's CanvasGroup.
        /// </summary>
        private readonly Property<float> _privateOpacityProperty = new Property<float>();
        public Property<float> OpacityProperty { get { return _privateOpacityProperty; } }
        public float Opacity
        {
            get { return OpacityProperty.GetValue(); }
            set { OpacityProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateNumberProperty = new Property<string>();
        public Property<string> NumberProperty { get { return _privateNumberProperty; } }
        public string Number
        {
            get { return NumberProperty.GetValue(); }
            set { NumberProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Starts as true here and is set to true again by every SetData call.
        /// </summary>
        private readonly Property<bool> _privateUseMetalPlacesProperty = new Property<bool>(true);
        public Property<bool> UseMetalPlacesProperty { get { return _privateUseMetalPlacesProperty; } }
        public bool UseMetalPlaces
        {
            get { return UseMetalPlacesProperty.GetValue(); }
            set { UseMetalPlacesProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateNameProperty = new Property<string>();
        public Property<string> NameProperty { get { return _privateNameProperty; } }
        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateSignatureProperty = new Property<string>();
        public Property<string> SignatureProperty { get { return _privateSignatureProperty; } }
        public string Signature
        {
            get { return SignatureProperty.GetValue(); }
            set { SignatureProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateOnlineProperty = new Property<bool>();
        public Property<bool> OnlineProperty { get { return _privateOnlineProperty; } }
        public bool Online
        {
            get { return OnlineProperty.GetValue(); }
            set { OnlineProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateHasFbIconProperty = new Property<bool>();
        public Property<bool> HasFbIconProperty { get { return _privateHasFbIconProperty; } }
        public bool HasFbIcon
        {
            get { return HasFbIconProperty.GetValue(); }
            set { HasFbIconProperty.SetValue(value); }
        }
        private readonly Property<Texture2D> _privateFBIconProperty = new Property<Texture2D>();
        public Property<Texture2D> FBIconProperty { get { return _privateFBIconProperty; } }
        public Texture2D FBIcon
        {
            get { return FBIconProperty.GetValue(); }
            set { FBIconProperty.SetValue(value); }
        }
        private readonly Property<int> _privateLevelProperty = new Property<int>();
        public Property<int> LevelProperty { get { return _privateLevelProperty; } }
        public int Level
        {
            get { return LevelProperty.GetValue(); }
            set { LevelProperty.SetValue(value); }
        }
        /// <summary>
        /// XP is kept as display text rather than as a number. The int accessor converts in both
        /// directions.
        /// </summary>
        private readonly Property<string> _privateXpProperty = new Property<string>();
        public Property<string> XpProperty { get { return _privateXpProperty; } }
        public int Xp
        {
            get {
                // Removes the group spaces before parsing. For example, "1 234 567" reads back as
                // 1234567.
                return int.Parse(XpProperty.GetValue().Replace(" ", string.Empty));
            }
            set
            {
                // Zero and negative values are stored as "0". A positive value is grouped by the
                // custom format and trimmed, so 1234567 becomes "1 234 567".
                XpProperty.SetValue(value <= 0 ? "0" : string.Format("{0:### ### ###}", value).Trim());
            }
        }
        private readonly Property<float> _privateUserXPProperty = new Property<float>();
        public Property<float> UserXPProperty { get { return _privateUserXPProperty; } }
        /// <summary>
        /// Used as an image fill amount by the binder.
        /// </summary>
        public float UserXP
        {
            get { return UserXPProperty.GetValue(); }
           set{
               // Caps progress at 1. Values below 0 are not raised.
               value = Mathf.Min(value, 1);
               UserXPProperty.SetValue(value);
           }
        }
        private readonly Property<int> _privateRatingProperty = new Property<int>();
        public Property<int> RatingProperty { get { return _privateRatingProperty; } }
        public int Rating
        {
            get { return RatingProperty.GetValue(); }
            set { RatingProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateClassVisibleProperty = new Property<bool>();
        public Property<bool> ClassVisibleProperty { get { return _privateClassVisibleProperty; } }
        public bool ClassVisible
        {
            get { return ClassVisibleProperty.GetValue(); }
            set { ClassVisibleProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateClassIconProperty = new Property<string>();
        public Property<string> ClassIconProperty { get { return _privateClassIconProperty; } }
        public string ClassIcon
        {
            get { return ClassIconProperty.GetValue(); }
            set { ClassIconProperty.SetValue(value); }
        }
        /// <summary>
        /// Shown by the binder only when ClassVisible is true and this is above 0.
        /// </summary>
        private readonly Property<int> _privateClassLevelProperty = new Property<int>();
        public Property<int> ClassLevelProperty { get { return _privateClassLevelProperty; } }
        public int ClassLevel
        {
            get { return ClassLevelProperty.GetValue(); }
            set { ClassLevelProperty.SetValue(value); }
        }
        private readonly Property<float> _privateClassXPProperty = new Property<float>();
        public Property<float> ClassXPProperty { get { return _privateClassXPProperty; } }
        public float ClassXP
        {
            get { return ClassXPProperty.GetValue(); }
            set { ClassXPProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Already lowercased by SetData, or empty. The binder looks the flag sprite up by this
        /// name and hides the image when no sprite is found.
        /// </summary>
        private readonly Property<string> _privateFlagProperty = new Property<string>();
        public Property<string> FlagProperty { get { return _privateFlagProperty; } }
        public string Flag
        {
            get { return FlagProperty.GetValue(); }
            set { FlagProperty.SetValue(value); }
        }
        
        private readonly Property<int> _privateLobbyStatusProperty = new Property<int>();
        public Property<int> LobbyStatusProperty { get { return _privateLobbyStatusProperty; } }
        public int LobbyStatus
        {
            get { return LobbyStatusProperty.GetValue(); }
            set { LobbyStatusProperty.SetValue(value); }
        }
        private readonly Property<string> _privateLobbyStatusTextProperty = new Property<string>();
        public Property<string> LobbyStatusTextProperty { get { return _privateLobbyStatusTextProperty; } }
        public string LobbyStatusText
        {
            get { return LobbyStatusTextProperty.GetValue(); }
            set { LobbyStatusTextProperty.SetValue(value); }
        }
        private readonly Property<string> _privateSimpleStatusTextProperty = new Property<string>();
        public Property<string> SimpleStatusTextProperty { get { return _privateSimpleStatusTextProperty; } }
        public string SimpleStatusText
        {
            get { return SimpleStatusTextProperty.GetValue(); }
            set { SimpleStatusTextProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Set directly by SetData or later by a guild reply. The binder redraws the status text
        /// through this property's OnChange.
        /// </summary>
        private readonly Property<string> _privateMemberStatusProperty = new Property<string>();
        public Property<string> MemberStatusProperty { get { return _privateMemberStatusProperty; } }
        public string MemberStatus
        {
            get { return MemberStatusProperty.GetValue(); }
            set { MemberStatusProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Computed from the loaded guild data and switched on when a guild reply arrives.
        /// </summary>
        private readonly Property<bool> _privateOrdenBadgeVisibleProperty = new Property<bool>();
        public Property<bool> OrdenBadgeVisibleProperty { get { return _privateOrdenBadgeVisibleProperty; } }
        public bool OrdenBadgeVisible
        {
            get { return OrdenBadgeVisibleProperty.GetValue(); }
            set { OrdenBadgeVisibleProperty.SetValue(value); }
        }
        /// <summary>
        /// Starts as a null badge context until SetData assigns one.
        /// </summary>
        public readonly EZData.VariableContext<Context.Menu.Orden.BadgeCustomizer.Badges.CustomBadgeContext> OrdenBadgeEzVariableContext = new EZData.VariableContext<Context.Menu.Orden.BadgeCustomizer.Badges.CustomBadgeContext>((Context.Menu.Orden.BadgeCustomizer.Badges.CustomBadgeContext)(null));
        public Context.Menu.Orden.BadgeCustomizer.Badges.CustomBadgeContext OrdenBadge
        {
            get { return OrdenBadgeEzVariableContext.Value; }
            set { OrdenBadgeEzVariableContext.Value = value; }
        }
        
        /// <summary>
        /// Holds a LeagueInfo that SetData rebuilds on every call from rawData and the network
        /// manager.
        /// </summary>
        public readonly VariableContext<LeagueInfo> LeagueEzVariableContext = new VariableContext<LeagueInfo>(default(LeagueInfo));
        public LeagueInfo League { get { return LeagueEzVariableContext.Value; } set { LeagueEzVariableContext.Value = value; } }
        
        private readonly Property<string> _privateControlTextProperty = new Property<string>();
        public Property<string> ControlTextProperty { get { return _privateControlTextProperty; } }
        public string ControlText
        {
            get { return ControlTextProperty.GetValue(); }
            set { ControlTextProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateControlActiveProperty = new Property<bool>();
        public Property<bool> ControlActiveProperty { get { return _privateControlActiveProperty; } }
        public bool ControlActive
        {
            get { return ControlActiveProperty.GetValue(); }
            set { ControlActiveProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateBlockedProperty = new Property<bool>();
        public Property<bool> BlockedProperty { get { return _privateBlockedProperty; } }
        public bool Blocked
        {
            get { return BlockedProperty.GetValue(); }
            set { BlockedProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateBlockedTextProperty = new Property<string>();
        public Property<string> BlockedTextProperty { get { return _privateBlockedTextProperty; } }
        public string BlockedText
        {
            get { return BlockedTextProperty.GetValue(); }
            set { BlockedTextProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Set once by the first two constructors from the under-age setting. It gates the photo
        /// lookup, and the binder uses it to hide the member status.
        /// </summary>
        private readonly Property<bool> _privateAdultProperty = new Property<bool>();
        public Property<bool> AdultProperty { get { return _privateAdultProperty; } }
        public bool Adult
        {
            get { return AdultProperty.GetValue(); }
            set { AdultProperty.SetValue(value); }
        }

        #endregion


    }
}
