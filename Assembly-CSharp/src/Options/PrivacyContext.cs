/*
 * Holds the player's online-status privacy setting and the actions of the privacy options tab.
 * Initialize loads the saved mode into PrivacyState and subscribes to visibility changes. Showing
 * the tab logs an analytics event, and hiding it saves the settings. Everyone, Friends and Noone
 * each write mode 0, 1 or 2 to the saved settings and to PrivacyState. They then send the matching
 * mode to the master service and save at once. OpenBlackList opens another window through the
 * injected handler, and Dispose removes the subscription made in Initialize.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;
using System;
using UnityClient;
using UnityClient.UI;

namespace Options
{
    public class PrivacyContext : Context, IInitializable, IDisposable
    {

        readonly INetworkManager _networkManager;
        readonly OptionsContext _optionsContext;
        
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<int> _privatePrivacyStateProperty = new Property<int>();

        public PrivacyContext(INetworkManager networkManager, OptionsContext optionsContext)
        {
            _networkManager = networkManager;
            _optionsContext = optionsContext;
        }

        /// <summary>
        /// Injected by Ninject after construction, so OpenBlackList relies on it being set before
        /// use.
        /// </summary>
        [Inject]
        public IWindowsHandler WindowsHandler { get; set; }

        public void Initialize()
        {
			SimpleLogger.Logger.Log<PrivacyContext>("PrivacyContext -> Initialize: mode == " + SettingsDataSerializer.Instance.SettingsData.PrivacyMode);
            // PrivacyState is set before the OnChange subscription, so this load runs no
            // visibility handler.
            PrivacyState = SettingsDataSerializer.Instance.SettingsData.PrivacyMode;
            VisibleProperty.OnChange += visibleProperty_OnChange;
        }

        /// <summary>
        /// Runs on every change of Visible. Opening logs the UI event and sets the current tab
        /// parameter, and closing saves the settings to disk.
        /// </summary>
        void visibleProperty_OnChange()
        {
            if (Visible)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("open_privacy");
                FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Settings_tab_privacy);
            }
            else
            {
                SettingsDataSerializer.Instance.Save();
            }
        }

        /// <summary>
        /// The order is local state first, then the server call, then Save. If the service call
        /// throws, PrivacyMode and PrivacyState already hold 0, but the save is skipped.
        /// </summary>
        public void Everyone()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("set_privacy_everyone");
            SettingsDataSerializer.Instance.SettingsData.PrivacyMode = 0;
			PrivacyState = 0;
			_networkManager.Client.MasterService.SetPublishingOnlineStatusMode(QuaneRel.Db.Model.Entities.PublishingOnlineStatusMode.Anyone);
			SettingsDataSerializer.Instance.Save();
            SimpleLogger.Logger.Log<PrivacyContext>("set_privacy_everyone");

        }

        /// <summary>
        /// Same flow as Everyone, with mode 1 mapped to PublishingOnlineStatusMode.Friends.
        /// </summary>
        public void Friends()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("set_privacy_friends");
            SettingsDataSerializer.Instance.SettingsData.PrivacyMode = 1;
			PrivacyState = 1;
			_networkManager.Client.MasterService.SetPublishingOnlineStatusMode(QuaneRel.Db.Model.Entities.PublishingOnlineStatusMode.Friends);
			SettingsDataSerializer.Instance.Save();
            SimpleLogger.Logger.Log<PrivacyContext>("set_privacy_friends");

		}

        /// <summary>
        /// Same flow as Everyone, with mode 2 mapped to PublishingOnlineStatusMode.None.
        /// </summary>
        public void Noone()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("set_privacy_noone");
			SettingsDataSerializer.Instance.SettingsData.PrivacyMode = 2;
			PrivacyState = 2;
			_networkManager.Client.MasterService.SetPublishingOnlineStatusMode(QuaneRel.Db.Model.Entities.PublishingOnlineStatusMode.None);
            SettingsDataSerializer.Instance.Save();
            SimpleLogger.Logger.Log<PrivacyContext>("set_privacy_noone");
        }

        public void OpenBlackList()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("open_black_list");
            WindowsHandler.ShowWindowByName(WindowType.BlackList);
        }

        /// <summary>
        /// Opens a Helpshift FAQ section through the SDK singleton. Unlike the other actions, it
        /// plays no click sound and records no UI event.
        /// </summary>
        public void OpenPolicy()
        {

            Helpshift.HelpshiftSdk.getInstance().showFAQSection("9");
        }
        public EZData.Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value, false); } }

        public EZData.Property<int> PrivacyStateProperty { get { return _privatePrivacyStateProperty; } }
        /// <summary>
        /// Holds 0, 1 or 2 when set by the three mode methods; Initialize copies whatever integer
        /// the saved settings contain.
        /// </summary>
        public int PrivacyState { get { return PrivacyStateProperty.GetValue(); } set { PrivacyStateProperty.SetValue(value, false); } }

        /// <summary>
        /// Must pair with Initialize; disposing without it removes a handler that was never added,
        /// which does nothing.
        /// </summary>
        public void Dispose()
        {
            VisibleProperty.OnChange -= visibleProperty_OnChange;
        }
    }
}
