/*
 * Drives a three-tab options screen: settings, account/privacy and about/credits. It exposes
 * bindable EZData properties and reacts to changes of the Active flag. Turning Active on fills in
 * the user id and build version and opens the settings tab. Turning it off saves settings, flushes
 * PlayerPrefs and hides every panel. Each tab method sets the Animator bools at once and shows or
 * hides the child contexts three frames later. All of these delayed actions share one
 * subscription, _animDisposable, and each new request disposes it first, so only the latest one
 * takes effect.
 */
using System;
using System.Linq;
using QuaneRel.Client;
using QuaneRel.Shared;
using UniRx;
using UnityClient;
using UnityClient.UI;
using UnityEngine;
using SA.Common.Models; // this is necessary for resolving Result object from Kits.
using Ninject;


namespace Options
{
    public class OptionsContext : EZData.Context, IDisposable
    { 

		private bool alreadyChackedForGCAcc = false;
        /// <summary>
        /// Holds whichever delayed tab or hide action is pending. It starts as Disposable.Empty so
        /// the first Dispose call in any method is harmless.
        /// </summary>
        private IDisposable _animDisposable = Disposable.Empty;
        private readonly INetworkManager _networkManager;

        /// <summary>
        /// The subscription to ActiveProperty made here is removed in Dispose. The injected
        /// contexts are used only in the handler, so they must be set before Active first changes.
        /// </summary>
        public OptionsContext(INetworkManager networkManager)
        {
            _networkManager = networkManager;

			ActiveProperty.OnChange += activeProperty_OnChange;
        }

        [Inject]
        public AccountManagement Account { get; set; }
    
        [Inject]
        public DialogPopup DialogPopup { get; set; }

        [Inject]
        public SettingsContext Settings { get; set; }

        [Inject]
        public PrivacyContext Privacy { get; set; }

        [Inject]
        public CreditsContext Credits { get; set; }


        /// <summary>
        /// Runs on every change of ActiveProperty and branches on the new value.
        /// </summary>
        private void activeProperty_OnChange()
        {
            if (Active)
            {

				FuseboxxManager.Instance.EventHadnler.RegisterUIEvent( "settings" );
                // load context data here

                UserId = _networkManager.Client.User.DbEntity.Id.ToString();
                BuildVersion = Application.version;
                if(Settings.Visible && Settings.CameraSettings) ObserveCamera.singleton.Settings(true);

                Visible = true;

                OnSettingsTab();
            }
            else
            {
                // Camera settings are saved only while that sub-view is open, and before
                // SaveOnClose. PlayerPrefs.Save follows both calls, so any PlayerPrefs values they
                // set are written in the same close.
                if (Settings.Visible && Settings.CameraSettings)
                {
                    Settings.SaveCameraAngle();
                }

                Settings.SaveOnClose();

                PlayerPrefs.Save();

                Visible = false;
                // Hides all child panels directly rather than through a tab method, so no pending
                // frame timer is needed.
                Settings.Visible = Privacy.Visible = Credits.Visible = Account.Visible = false;
            }
        }

        /// <summary>
        /// Shows the context and the settings tab before setting the "in" animation flag, and
        /// clears "out" so both flags are never true together.
        /// </summary>
        private void AnimateIn()
        {
            Visible = true;

            OnSettingsTab();

         
    
            Animator.SetBool("out", false);
            Animator.SetBool("in", true);
        }

        /// <summary>
        /// Clears every tab flag so that the next open starts from no selected tab.
        /// </summary>
        private void AnimateOut()
        {
            Animator.SetBool("in", false);
            Animator.SetBool("out", true);
            Animator.SetBool("settings", false);
            Animator.SetBool("account", false);
            Animator.SetBool("about", false);
            Animator.SetBool("camera", false);
            Animator.SetBool("credits", false);
            // Cancels any pending tab switch so that its delayed visibility change cannot reopen
            // panels after the screen starts closing.
            _animDisposable.Dispose();

            // With camera settings showing, the context is hidden at once. Otherwise the hide
            // waits 150 ms behind the "out" flag.
            if (Settings.Visible && Settings.CameraSettings)
            {
                Visible = false;
                Animator.SetBool("out", false);
            }
            else
            {
                _animDisposable = Observable.Timer(TimeSpan.FromMilliseconds(150)).Subscribe(_ =>
                {
                    Visible = false;
                    Animator.SetBool("out", false);
                    // Inside the callback, _animDisposable is this timer's own subscription,
                    // because Subscribe has returned and the field has been assigned long before
                    // 150 ms pass.
                    _animDisposable.Dispose();
                });
            }
        }


        public void ShowSupport()
        {
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent( "help" );
			
			Application.OpenURL ("https://www.facebook.com/examplegamepage");

        }

        /// <summary>
        /// Builds a coloured heading from the result: red "Sorry!" text when IsFailed is true,
        /// green "It's okay!" text when it is false. It then shows that heading in the dialog
        /// popup, calling Init before Show.
        /// </summary>
        private void OnMailResult(Result mailRes)
        {
            string heading;
            heading = mailRes.IsFailed ? DialogPopup.RED+"Sorry! "+DialogPopup.ENDCLR + DialogPopup.WHITE + "An error occured while sending your request to the support..." + DialogPopup.ENDCLR 
                : 
                DialogPopup.GREEN + "It's okay! " + DialogPopup.ENDCLR + DialogPopup.WHITE + "Your request was successfully sent to the support." + DialogPopup.ENDCLR;

            DialogPopup.Init();
            DialogPopup.Show(heading, true, null, null);
        }


        public void ShowFAQ()
        {
            Application.OpenURL("https://help.example/a/example-game/");
        }

        public void ShowAnswersHQ()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("discuss");
            Application.OpenURL(FuseboxxManager.Instance.GetAnswersQA_URL());
        }


    	#region UNITY_CLIENT

    	[Inject] public IWindowsHandler WindowsHandler { get; set; }

    	#endregion

        /// <summary>
        /// Leaves the screen through the window handler, not by setting Active.
        /// </summary>
        public void Back()
        {
            WindowsHandler.OpenPreviousWindow();
        }

        /// <summary>
        /// The "settings" animator tab also makes Account visible together with Settings, while the
        /// "account" tab below shows only Privacy.
        /// </summary>
        public void OnSettingsTab()
        {
			AudioManager.Instance.PlayUISound( MenuSound.UI.Click, SoundPriority.Low );

            TopTab = "settings";

            Animator.SetBool("settings", true);
            Animator.SetBool("account", false);
            Animator.SetBool("about", false);
            Animator.SetBool("camera", false);
            Animator.SetBool("credits", false);

            // Disposing first means that a quick switch wins. For example, OnSettingsTab followed
            // by OnPrivacyTab within three frames cancels the settings callback, so only Privacy
            // becomes visible.
            _animDisposable.Dispose();
            _animDisposable = Observable.TimerFrame(3).Subscribe(_ =>
            {
				FuseboxxManager.Instance.EventHadnler.RegisterUIEvent( "tab_settings" );
		 		FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(  UIParameter.Settings_tab_settings );

                // Panel visibility changes three frames after the animator flags, giving the
                // animator those frames to act on the new tab first.
                Account.Visible = Settings.Visible = true;
                Privacy.Visible = Credits.Visible = false; 

                _animDisposable.Dispose();

            });

        }

        /// <summary>
        /// Uses the "account" animator tab and TopTab value, but the visible panel is Privacy.
        /// </summary>
        public void OnPrivacyTab()
        {
			AudioManager.Instance.PlayUISound( MenuSound.UI.Click, SoundPriority.Low );

            TopTab = "account";

            Animator.SetBool("settings", false);
            Animator.SetBool("account", true);
            Animator.SetBool("about", false);
            Animator.SetBool("camera", false);
            Animator.SetBool("credits", false);

            // Same cancel-then-schedule rule as the settings tab, so at most one panel swap is
            // ever pending.
            _animDisposable.Dispose();
            _animDisposable = Observable.TimerFrame(3).Subscribe(_ =>
            {
                
                Privacy.Visible = true;
				
                Account.Visible = Settings.Visible = Credits.Visible = false;
                _animDisposable.Dispose();
            });
        }

        /// <summary>
        /// Uses the "about" animator tab and TopTab value to show the Credits panel.
        /// </summary>
        public void OnCreditsTab()
        {
			AudioManager.Instance.PlayUISound( MenuSound.UI.Click, SoundPriority.Low );

            TopTab = "about";

            Animator.SetBool("settings", false);
            Animator.SetBool("account", false);
            Animator.SetBool("about", true);
            Animator.SetBool("camera", false);
            Animator.SetBool("credits", false);

            _animDisposable.Dispose();
            _animDisposable = Observable.TimerFrame(3).Subscribe(_ =>
            {
                Credits.Visible = true;
                Account.Visible = Settings.Visible = Privacy.Visible = false;
                _animDisposable.Dispose();
            });
        }


        public void OnReport()
        {
            Debug.LogError("OnReport is not implemented yet");
        }




        /// <summary>
        /// Each public value has an EZData.Property backing store, and the plain getters and
        /// setters go through GetValue and SetValue. UI bindings therefore see every change made in
        /// code.
        /// </summary>
        public EZData.Property<String> TopTabProperty { get { return _privateTopTabProperty; } } private readonly EZData.Property<string> _privateTopTabProperty = new EZData.Property<String>();
        public string TopTab
        {
            get { return TopTabProperty.GetValue(); }
            set { TopTabProperty.SetValue(value); }
        }

        public EZData.Property<Boolean> VisibleProperty { get { return _privateVisibleProperty; } } private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<Boolean>();
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }


        /// <summary>
        /// The property object is public so that bindings can set it, while the bool wrapper is
        /// private. Any change raises OnChange and runs activeProperty_OnChange.
        /// </summary>
        public EZData.Property<Boolean> ActiveProperty { get { return _privateActiveProperty; } } private readonly EZData.Property<bool> _privateActiveProperty = new EZData.Property<Boolean>();
        private bool Active
        {
            get { return ActiveProperty.GetValue(); }
            set { ActiveProperty.SetValue(value); }
        }

        public EZData.Property<String> UserIdProperty { get { return _privateUserIdProperty; } } private readonly EZData.Property<string> _privateUserIdProperty = new EZData.Property<String>();
        public string UserId
        {
            get { return UserIdProperty.GetValue(); }
            set { UserIdProperty.SetValue(value); }
        }

        public EZData.Property<String> BuildVersionProperty { get { return _privateBuildVersionProperty; } } private readonly EZData.Property<string> _privateBuildVersionProperty = new EZData.Property<String>();
        public string BuildVersion
        {
            get { return BuildVersionProperty.GetValue(); }
            set { BuildVersionProperty.SetValue(value); }
        }

        /// <summary>
        /// The Animator is supplied through this bindable property. The tab and animation methods
        /// dereference it without a null check, so it must be set before they run.
        /// </summary>
        public EZData.Property<Animator> AnimatorProperty { get { return _privateAnimatorProperty; } } private readonly EZData.Property<Animator> _privateAnimatorProperty = new EZData.Property<Animator>();
        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value); }
        }

		

        /// <summary>
        /// Unhooks the Active handler added in the constructor and cancels any pending delayed
        /// action, so no callback runs after disposal.
        /// </summary>
        public void Dispose()
        {
            ActiveProperty.OnChange -= activeProperty_OnChange;
            _animDisposable.Dispose();
        }
    }
}
