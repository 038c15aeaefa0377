/*
 * Holds the state behind the settings screen: sound, music, notifications, online status, joystick
 * options, slider values and the camera angle. Each option is a string or numeric property that
 * the UI binds to. Click handlers flip the matching flag on the shared
 * SettingsDataSerializer.Instance.SettingsData object, mirror it into a bound property, register a
 * UI event and usually save at once. Slider values are written back only by SaveOnClose, and
 * push-notification changes are sent to the server only there. The container constructs the
 * object, then calls Initialize to load state and attach change handlers. Dispose detaches those
 * handlers and cancels any pending camera-panel timer.
 */
using System;
using EZData;
using QuaneRel;
using QuaneRel.Db.Model.Entities;
using UniRx;
using UnityClient;
using UnityEngine;

namespace Options
{
    /// <summary>
    /// Binds the settings screen to the saved settings data. Property change handlers tie UI values
    /// to sounds, events and camera previews.
    /// </summary>
    public class SettingsContext : Context, Ninject.IInitializable, IDisposable
    {
        /// <summary>
        /// String states the UI binds to. ON and OFF mirror boolean settings. CLASSIC, FAST and
        /// INVISIBLE are the three joystick types held in TypeState.
        /// </summary>
        public const string ON = "on";
        public const string OFF = "off";
        public const string CLASSIC = "classic";
        public const string FAST = "fast";
        public const string INVISIBLE = "invisible";

        /// <summary>
        /// Starts as Disposable.Empty so the camera methods and Dispose can dispose it before any
        /// timer has been created.
        /// </summary>
        private IDisposable _animDisposable = Disposable.Empty;
        /// <summary>
        /// Read once in the constructor and used by ResetCameraAngle as the value to restore.
        /// </summary>
        private int _cameraDefaultAngle;

        private UnityClient.INetworkManager _networkManager;
        /// <summary>
        /// Flipped by every notification toggle, so two toggles cancel out. SaveOnClose acts on it
        /// and then clears it.
        /// </summary>
        private bool _notificationsChanged;
        /// <summary>
        /// Last whole-number slider values already announced. The change handlers compare against
        /// them so that sub-integer slider moves stay silent.
        /// </summary>
        private int _prevSens;
        private int _prevTurnSpeed;

        public SettingsContext(UnityClient.INetworkManager networkManager)
        {
            _networkManager = networkManager;

            // The handler is attached before CameraAngle is assigned, so the assignment below can
            // already run it. Visible and CameraSettings are both still false then, so the only
            // effect is to fill CameraAngleInt.
            CameraAngleProperty.OnChange += cameraAngleProperty_OnChange;

            _cameraDefaultAngle = SettingsDataSerializer.Instance.CameraDefaultAngle;
            CameraAngle = SettingsDataSerializer.Instance.SettingsData.CameraAngle;
        }

        /// <summary>
        /// Keeps CameraAngleInt in step with the float slider and, while the camera panel is open,
        /// previews the angle live. The camera used is the match camera if one exists, otherwise
        /// the observe camera.
        /// </summary>
        void cameraAngleProperty_OnChange()
        {
            // Sound and event only while the screen is shown, so programmatic changes made while
            // it is hidden, such as in the constructor, stay quiet.
            if(Visible) {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Settings_tab_camera, "camera_adjust_change");
                AudioManager.Instance.PlayUISound(MenuSound.UI.VerticalSlide, SoundPriority.High);
            }

            // The cast truncates toward zero, so 37.8 becomes 37. SaveCameraAngle persists this
            // truncated value.
            CameraAngleIntProperty.SetValue((int)CameraAngle);

            // CameraSettings turns true only three frames after OnCameraSettings, so slider
            // changes before that do not move the camera.
            if(CameraSettings)
            {
                if(IsMatch)
                    RPGCamera.singleton.PreviewVerticalAngle(CameraAngle);
                else
                    ObserveCamera.singleton.VerticalAngle(CameraAngle); 

            }
        }

        /// <summary>
        /// Called after construction. UpdateSettingsStates must run first because ShowState is read
        /// on the next lines.
        /// </summary>
        public void Initialize()
        {
            UpdateSettingsStates();
            var settings = SettingsDataSerializer.Instance.SettingsData;

            SimpleLogger.Logger.Log<SettingsContext>("SettingsContext -> Initialize, NotificationsEnabled = " + settings.NotificationsEnabled);

            // ShowState is OFF when JoystickType is 0 or less, which is the invisible joystick.
            // That type always pairs with DpadTwitchy true, so this corrects and saves the stored
            // data before TypeState is derived.
            if(ShowState.Equals(OFF))
            {
                settings.DpadTwitchy = true;
                SettingsDataSerializer.Instance.Save();
            }

            FloatState = settings.JoystickFloat ? ON : OFF;
            // Example: JoystickType 1 with DpadTwitchy false gives CLASSIC, and JoystickType 1
            // with DpadTwitchy true gives FAST. JoystickType 0 gives INVISIBLE whatever
            // DpadTwitchy holds.
            TypeState = !ShowState.Equals(OFF)
                ? (settings.DpadTwitchy ? FAST : CLASSIC)
                : INVISIBLE;
            DPadSensitivity = settings.ControlSensitivity;
            // The baseline is set and the handler attached only after the loaded value is
            // assigned, so loading does not play the slide sound or register an event.
            _prevSens = (int)DPadSensitivity;
            DPadSensitivityProperty.OnChange += dPadSensitivityProperty_OnChange;
            TurnSpeed = settings.ControlTurnSpeed;
            _prevTurnSpeed = (int)TurnSpeed;
            TurnSpeedProperty.OnChange += turnSpeedProperty_OnChange;
            VisibleProperty.OnChange += visibleProperty_OnChange;
        }

        /// <summary>
        /// Copies the stored flags into the bound string properties. It is called from Initialize
        /// and again each time the screen becomes visible. NotificationsEnabled is an int, and only
        /// the value 1 counts as ON. Adult is the inverse of UnderAge.
        /// </summary>
        void UpdateSettingsStates()
        {
            var settings = SettingsDataSerializer.Instance.SettingsData;
            SoundState = settings.SoundOn ? ON : OFF;
            MusicState = settings.MusicOn ? ON : OFF;
            NotificationState = settings.NotificationsEnabled == 1 ? ON : OFF;
            OnlineState = settings.ShowOnlineStatusOn ? ON : OFF;
            Adult = ! settings.UnderAge;
            ShowState = settings.JoystickType > 0 ? ON : OFF;
            InversionState = settings.JoystickInversion ? ON : OFF;
            AssistState = settings.JoystickAssist ? ON : OFF;
        }

        /// <summary>
        /// Fires only when the rounded value crosses an integer. For example, 4.3 to 4.6 changes
        /// the rounded value from 4 to 5 and fires. A later move to 4.9 still rounds to 5 and stays
        /// silent.
        /// </summary>
        void dPadSensitivityProperty_OnChange()
        {
            if(_prevSens != Mathf.RoundToInt(DPadSensitivity))
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_invisible_sensitivity_change");
                AudioManager.Instance.PlayUISound(MenuSound.UI.HorizontalSlide, SoundPriority.High);
                _prevSens = Mathf.RoundToInt(DPadSensitivity);
            }
        }

        /// <summary>
        /// Same integer-step rule as the sensitivity slider, applied to the turn speed slider.
        /// </summary>
        void turnSpeedProperty_OnChange()
        {
            if(_prevTurnSpeed != Mathf.RoundToInt(TurnSpeed))
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_turnspeed_change");
                AudioManager.Instance.PlayUISound(MenuSound.UI.HorizontalSlide, SoundPriority.High);
                _prevTurnSpeed = Mathf.RoundToInt(TurnSpeed);
            }
        }

        /// <summary>
        /// Showing the screen loads the alternative max-turn value into TurnSwipeSensitivity.
        /// Hiding the screen saves the settings data.
        /// </summary>
        void visibleProperty_OnChange()
        {
            if(Visible)
            {
                TurnSwipeSensitivity = SettingsDataSerializer.Instance.SettingsData.JoystickAlternativeMaxTurn;
            }
            else
            {
                SettingsDataSerializer.Instance.Save();
            }
        }

        /// <summary>
        /// Always writes the rounded slider values, since the slider handlers never store them.
        /// Push settings are handled only outside a match, and only when the notification flag has
        /// changed an odd number of times since the last close.
        /// </summary>
        public void SaveOnClose(bool isMatch = false)
        {
            SimpleLogger.Logger.Log<SettingsContext>("SaveOnClose");
            SettingsDataSerializer.Instance.SettingsData.ControlSensitivity = Mathf.RoundToInt(DPadSensitivity);
            SettingsDataSerializer.Instance.SettingsData.ControlTurnSpeed = Mathf.RoundToInt(TurnSpeed);
            if(!isMatch)
            {
                SimpleLogger.Logger.Log<SettingsContext>("notifications сhanged = " + _notificationsChanged);

                if(_notificationsChanged)
                {
                    // Read from the stored data rather than NotificationState, which
                    // OnNotification keeps in step with it.
                    var enableNotifications = SettingsDataSerializer.Instance.SettingsData.NotificationsEnabled == 1;                    
                    SimpleLogger.Logger.Log<SettingsContext>("SettingsContext -> SaveOnClose, enableNotifications = " + enableNotifications);
                    // отправляем настройку push нотификаций
                    if(!String.IsNullOrEmpty(EntitiesRepository.Instance.DeviceToken))
                    {
                        // The server call is made only when a device token exists. Its reply
                        // arrives later through OnReceived and is only logged, so a failure leaves
                        // the local setting as chosen.
                        _networkManager.Client.MasterService.ChangePushSettings(enableNotifications, EntitiesRepository.Instance.DeviceToken)
                            .OnReceived += (res) =>
                            {
                                if (res.HasResult && res.Result)
                                {
                                    SimpleLogger.Logger.Log("SettingsContext -> SaveOnClose, push settings changed to " + enableNotifications);
                                }
                                else
                                {
                                    SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Error, "SettingsContext -> SaveOnClose, change push settings failed (E4402)");
                                }
                            };  
                    }
                    // Turning notifications off cancels every local notification. Turning them on
                    // re-initialises local notifications only for adults, and under-age users get
                    // none.
                    if(!enableNotifications)
                        LocalNotificationManager.Instance.CancelAllNotifications();
                    if(enableNotifications && Adult)
                        LocalNotificationManager.Instance.Init();


                    // Cleared only after the change has been applied, so the next close does not
                    // resend it.
                    _notificationsChanged = false;
                }
            }
            // Runs on both paths, so the slider values are persisted even during a match.
            SettingsDataSerializer.Instance.Save();
        }

        /// <summary>
        /// Toggles SoundOn, mirrors it into SoundState, saves, and then has the audio manager
        /// reapply settings. That last step follows the save and flag change so it sees the new
        /// value.
        /// </summary>
        public void OnSound()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, true);

            var settings = SettingsDataSerializer.Instance.SettingsData;
            if(settings.SoundOn)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("sound_off");
                settings.SoundOn = false;
                SoundState = OFF;
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("sound_on");
                SoundState = ON;
                settings.SoundOn = true;
            }

            SettingsDataSerializer.Instance.Save();

            AudioManager.Instance.ApplySettings();

        }

        /// <summary>
        /// Same toggle pattern as OnSound, for MusicOn and MusicState.
        /// </summary>
        public void OnMusic()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            var settings = SettingsDataSerializer.Instance.SettingsData;

            if(settings.MusicOn)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("music_off");
                settings.MusicOn = false;
                MusicState = OFF;
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("music_on");
                settings.MusicOn = true;
                MusicState = ON;
            }

            SettingsDataSerializer.Instance.Save();
            AudioManager.Instance.ApplySettings();
        }

        /// <summary>
        /// Flips the stored flag between 1 and 0 and saves at once. The server and local
        /// notification work is deferred to SaveOnClose, driven by _notificationsChanged.
        /// </summary>
        public void OnNotification() 
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            var settings = SettingsDataSerializer.Instance.SettingsData;
            var enablePush = settings.NotificationsEnabled == 1;
            SimpleLogger.Logger.Log<SettingsContext>("SettingsContext -> OnNotification, enablePush = " + enablePush);
            if(enablePush)
            {                
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("notifications_off");
                NotificationState = OFF;
                settings.NotificationsEnabled = 0;
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("notifications_on");
                NotificationState = ON;
                settings.NotificationsEnabled = 1;
            }

            // Toggling rather than setting true lets on-then-off within one visit net out to no
            // change. For example, two clicks leave _notificationsChanged false, and SaveOnClose
            // skips the push update.
            _notificationsChanged = !_notificationsChanged;

            SettingsDataSerializer.Instance.Save();
            SimpleLogger.Logger.Log<SettingsContext>("pushMotificationsChanged = " + _notificationsChanged);
        }

        /// <summary>
        /// Unlike notifications, the online status mode is sent to the server right away on each
        /// click. The reply is not awaited, and the local flag is updated regardless.
        /// </summary>
        public void OnOnlineStatus()
        {   
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            var settings = SettingsDataSerializer.Instance.SettingsData;  
            var enable = settings.ShowOnlineStatusOn;
            if(enable)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("online_status_off");
                OnlineState = OFF;
                _networkManager.Client.MasterService.SetPublishingOnlineStatusMode(PublishingOnlineStatusMode.None);
                settings.ShowOnlineStatusOn = false;
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("online_status_on");
                OnlineState = ON;
                _networkManager.Client.MasterService.SetPublishingOnlineStatusMode(PublishingOnlineStatusMode.Anyone);
                settings.ShowOnlineStatusOn = true;
            }

            SettingsDataSerializer.Instance.Save();
        }

        /// <summary>
        /// Same toggle pattern, for JoystickInversion and InversionState.
        /// </summary>
        public void OnInversion()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            var settings = SettingsDataSerializer.Instance.SettingsData;

            if(settings.JoystickInversion)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_inverted_off");
                settings.JoystickInversion = false;
                InversionState = OFF;
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_inverted_on");
                settings.JoystickInversion = true;
                InversionState = ON;
            }

            SettingsDataSerializer.Instance.Save();
        }

        /// <summary>
        /// Switches only between invisible and classic. JoystickType 0 leads to classic, and any
        /// other value leads to invisible, so fast is reachable only through OnFast.
        /// </summary>
        public void OnDpadType()
        {
            if(SettingsDataSerializer.Instance.SettingsData.JoystickType == 0)
                OnClassic();
            else
                OnInvisible();
        }

        /// <summary>
        /// The three joystick types map as follows: invisible is type 0 with DpadTwitchy true,
        /// classic is type 1 with false, and fast is type 1 with true. The ShowState setter also
        /// updates ShowDPad.
        /// </summary>
        public void OnInvisible()
        {
            SimpleLogger.Logger.Log<SettingsContext>("choose dpad type: Invisible");
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_invisible");
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            var settings = SettingsDataSerializer.Instance.SettingsData;
            settings.JoystickType = 0;
            ShowState = OFF;
            settings.DpadTwitchy = true;
            TypeState = INVISIBLE;

            SettingsDataSerializer.Instance.Save();
            // The joystick thumb is re-initialised after the data has been changed and saved.
            JoystickArea.singleton.thumb.Init();
        }

        /// <summary>
        /// Sets type 1 with DpadTwitchy false. Apart from those values, the steps match
        /// OnInvisible.
        /// </summary>
        public void OnClassic()
        {   
            SimpleLogger.Logger.Log<SettingsContext>("choose dpad type: Classic");
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_classic");
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            var settings = SettingsDataSerializer.Instance.SettingsData;
            settings.JoystickType = 1;
            ShowState = ON;
            settings.DpadTwitchy = false;
            TypeState = CLASSIC;

            SettingsDataSerializer.Instance.Save();
            JoystickArea.singleton.thumb.Init();
        }

        /// <summary>
        /// Sets type 1 with DpadTwitchy true. Apart from those values, the steps match OnInvisible.
        /// </summary>
        public void OnFast()
        {
            SimpleLogger.Logger.Log<SettingsContext>("choose dpad type: Fast");
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_fast"); 
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            var settings = SettingsDataSerializer.Instance.SettingsData;
            settings.JoystickType = 1;
            ShowState = ON;
            settings.DpadTwitchy = true;
            TypeState = FAST;

            SettingsDataSerializer.Instance.Save();
            JoystickArea.singleton.thumb.Init();
        }

        /// <summary>
        /// Same toggle pattern, for JoystickFloat and FloatState.
        /// </summary>
        public void OnFloat()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            var settings = SettingsDataSerializer.Instance.SettingsData;

            if(settings.JoystickFloat)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_floating_off");
                settings.JoystickFloat = false;
                FloatState = OFF;
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_floating_on");
                settings.JoystickFloat = true;
                FloatState = ON;
            }

            SettingsDataSerializer.Instance.Save();
        }

        /// <summary>
        /// Same toggle pattern, for JoystickAssist and AssistState.
        /// </summary>
        public void OnAssist()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            var settings = SettingsDataSerializer.Instance.SettingsData;
            if(settings.JoystickAssist)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_autoface_off");
                settings.JoystickAssist = false;
                AssistState = OFF;
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("control_autoface_on");
                settings.JoystickAssist = true;
                AssistState = ON;
            }

            SettingsDataSerializer.Instance.Save();
        }

        /// <summary>
        /// A live RPGCamera singleton is taken to mean a match is running. Otherwise the camera
        /// methods use ObserveCamera.singleton.
        /// </summary>
        bool IsMatch => RPGCamera.singleton != null;

        /// <summary>
        /// Puts the active camera into edit mode at the current slider angle. CameraSettings turns
        /// true three Update frames later. From then on, slider changes preview live through
        /// cameraAngleProperty_OnChange.
        /// </summary>
        public void OnCameraSettings()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Settings_tab_camera, "camera_adjust");

            if(IsMatch)
            {
                RPGCamera.singleton.SetEditMode(true);
                RPGCamera.singleton.PreviewVerticalAngle(CameraAngle);
            }
            else
                ObserveCamera.singleton.Settings(true, CameraAngle); 
                
            
            // Any timer still pending from an earlier open, save or cancel is disposed first.
            // Without this, a stale timer could fire later and set CameraSettings to the wrong
            // value.
            _animDisposable.Dispose();
            _animDisposable = Observable.TimerFrame(3, FrameCountType.Update)
                .Subscribe(_ => { 
                        CameraSettings = true;
                        // The subscription disposes itself after its single tick.
                        _animDisposable.Dispose();
                });
        }

        /// <summary>
        /// Persists CameraAngleInt, the truncated mirror of the slider, and then leaves edit mode.
        /// CameraSettings turns false after the same three-frame delay.
        /// </summary>
        public void SaveCameraAngle()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.BackClick, SoundPriority.High);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("camera_adjust_back");

            SettingsDataSerializer.Instance.SettingsData.CameraAngle = CameraAngleInt;
            SettingsDataSerializer.Instance.Save();

            if(IsMatch)
                RPGCamera.singleton.SetEditMode(false);
            else
                ObserveCamera.singleton.Settings(false, 0);
            
            _animDisposable.Dispose();
            _animDisposable = Observable.TimerFrame(3, FrameCountType.Update)
                .Subscribe(_ => { 
                    CameraSettings = false;
                    _animDisposable.Dispose();
                });
        }

        /// <summary>
        /// Leaves edit mode without saving and restores the slider from the stored angle. The
        /// stored value is not changed.
        /// </summary>
        public void CancelCameraAngle()
        {
            if(IsMatch)
                RPGCamera.singleton.SetEditMode(false);
            else
                ObserveCamera.singleton.Settings(false, 0);

            // CameraSettings is still true until the timer below fires. If this assignment changes
            // the value, the change handler therefore also pushes the restored angle to the
            // camera.
            CameraAngle = SettingsDataSerializer.Instance.SettingsData.CameraAngle;
            
            _animDisposable.Dispose();
            _animDisposable = Observable.TimerFrame(3, FrameCountType.Update)
                .Subscribe(_ => { 
                    CameraSettings = false;
                    _animDisposable.Dispose();
                });
        }

        /// <summary>
        /// Sets the slider to the default angle, which also updates CameraAngleInt and any live
        /// preview through the change handler. It stores and saves the default at once and does not
        /// leave edit mode.
        /// </summary>
        public void ResetCameraAngle()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Settings_tab_camera, "camera_adjust_reset");
            CameraAngle = _cameraDefaultAngle;
            SettingsDataSerializer.Instance.SettingsData.CameraAngle = _cameraDefaultAngle;
            SettingsDataSerializer.Instance.Save();
        }
               
        /// <summary>
        /// The property pairs below follow one pattern: a private EZData Property that the UI binds
        /// to, and a plain accessor that reads and writes its value.
        /// </summary>
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty
        {
            get
            {
                return _privateVisibleProperty;
            }
        }
        /// <summary>
        /// Becoming visible first refreshes every string state from the stored data. Handlers and
        /// bindings reacting to VisibleProperty therefore see current values. Hiding the screen
        /// skips the refresh.
        /// </summary>
        public bool Visible
        {
            get
            {
                return VisibleProperty.GetValue();
            }
            set
            {
                if(value) // только при включении
                    UpdateSettingsStates();

                VisibleProperty.SetValue(value);
            }
        }

        private readonly Property<bool> _privateAdultProperty = new Property<bool>();
        public Property<bool> AdultProperty
        {
            get
            {
                return _privateAdultProperty;
            }
        }
        /// <summary>
        /// Set only from UpdateSettingsStates. SaveOnClose reads it to decide whether local
        /// notifications may be re-initialised.
        /// </summary>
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

        private readonly Property<bool> _privateCameraSettingsProperty = new Property<bool>();
        public Property<bool> CameraSettingsProperty
        {
            get
            {
                return _privateCameraSettingsProperty;
            }
        }
        /// <summary>
        /// True only while the camera panel is open. It is switched through the three-frame timers,
        /// and it gates live angle previews.
        /// </summary>
        public bool CameraSettings
        {
            get
            {
                return CameraSettingsProperty.GetValue();
            }
            set
            {
                CameraSettingsProperty.SetValue(value);
            }
        }

        private readonly Property<float> _privateCameraAngleProperty = new Property<float>();
        public Property<float> CameraAngleProperty
        {
            get
            {
                return _privateCameraAngleProperty;
            }
        }
        /// <summary>
        /// The slider's float angle. Every change runs cameraAngleProperty_OnChange.
        /// </summary>
        public float CameraAngle
        {
            get
            {
                return CameraAngleProperty.GetValue();
            }
            set
            {
                CameraAngleProperty.SetValue(value);
            }
        }

        private readonly Property<int> _privateCameraAngleIntProperty = new Property<int>();
        public Property<int> CameraAngleIntProperty
        {
            get
            {
                return _privateCameraAngleIntProperty;
            }
        }
        /// <summary>
        /// Written only by cameraAngleProperty_OnChange as a truncated copy of CameraAngle, and
        /// read when the angle is saved.
        /// </summary>
        public int CameraAngleInt
        {
            get
            {
                return CameraAngleIntProperty.GetValue();
            }
            set
            {
                CameraAngleIntProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateSoundStateProperty = new Property<string>();
        public Property<string> SoundStateProperty
        {
            get
            {
                return _privateSoundStateProperty;
            }
        }
        public string SoundState
        {
            get
            {
                return SoundStateProperty.GetValue();
            }
            set
            {
                SoundStateProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateMusicStateProperty = new Property<string>();
        public Property<string> MusicStateProperty
        {
            get
            {
                return _privateMusicStateProperty;
            }
        }
        public string MusicState
        {
            get
            {
                return MusicStateProperty.GetValue();
            }
            set
            {
                MusicStateProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateNotificationStateProperty = new Property<string>();
        public Property<string> NotificationStateProperty
        {
            get
            {
                return _privateNotificationStateProperty;
            }
        }
        public string NotificationState
        {
            get
            {
                return NotificationStateProperty.GetValue();
            }
            set
            {
                NotificationStateProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateOnlineStateProperty = new Property<string>();
        public Property<string> OnlineStateProperty
        {
            get
            {
                return _privateOnlineStateProperty;
            }
        }
        public string OnlineState
        {
            get
            {
                return OnlineStateProperty.GetValue();
            }
            set
            {
                OnlineStateProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateCurrentLanguageProperty = new Property<string>();
        public Property<string> CurrentLanguageProperty
        {
            get
            {
                return _privateCurrentLanguageProperty;
            }
        }
        public string CurrentLanguage
        {
            get
            {
                return CurrentLanguageProperty.GetValue();
            }
            set
            {
                CurrentLanguageProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateShowStateProperty = new Property<string>();
        public Property<string> ShowStateProperty
        {
            get
            {
                return _privateShowStateProperty;
            }
        }
        /// <summary>
        /// Also sets ShowDPad, true only for ON. Setting a null value throws, because Equals is
        /// called on it.
        /// </summary>
        public string ShowState
        {
            get
            {
                return ShowStateProperty.GetValue();
            }
            set
            {
                ShowDPad = value.Equals(ON);
                ShowStateProperty.SetValue(value);
            }
        }

        private readonly Property<bool> _privateShowDPadProperty = new Property<bool>();
        public Property<bool> ShowDPadProperty
        {
            get
            {
                return _privateShowDPadProperty;
            }
        }
        public bool ShowDPad
        {
            get
            {
                return ShowDPadProperty.GetValue();
            }
            set
            {
                ShowDPadProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateTypeStateProperty = new Property<string>();
        public Property<string> TypeStateProperty
        {
            get
            {
                return _privateTypeStateProperty;
            }
        }
        /// <summary>
        /// Holds CLASSIC, FAST or INVISIBLE.
        /// </summary>
        public string TypeState
        {
            get
            {
                return TypeStateProperty.GetValue();
            }
            set
            {
                TypeStateProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateFloatStateProperty = new Property<string>();
        public Property<string> FloatStateProperty
        {
            get
            {
                return _privateFloatStateProperty;
            }
        }
        public string FloatState
        {
            get
            {
                return FloatStateProperty.GetValue();
            }
            set
            {
                FloatStateProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateInversionStateProperty = new Property<string>();
        public Property<string> InversionStateProperty
        {
            get
            {
                return _privateInversionStateProperty;
            }
        }
        public string InversionState
        {
            get
            {
                return InversionStateProperty.GetValue();
            }
            set
            {
                InversionStateProperty.SetValue(value);
            }
        }

        private readonly Property<string> _privateAssistStateProperty = new Property<string>();
        public Property<string> AssistStateProperty
        {
            get
            {
                return _privateAssistStateProperty;
            }
        }
        public string AssistState
        {
            get
            {
                return AssistStateProperty.GetValue();
            }
            set
            {
                AssistStateProperty.SetValue(value);
            }
        }

        private readonly Property<float> _privateDPadSensitivityProperty = new Property<float>();
        public Property<float> DPadSensitivityProperty
        {
            get
            {
                return _privateDPadSensitivityProperty;
            }
        }
        /// <summary>
        /// The value is stored only on close, as its rounded integer. Changes in between only
        /// trigger sounds and events.
        /// </summary>
        public float DPadSensitivity
        {
            get
            {
                return DPadSensitivityProperty.GetValue();
            }
            set
            {
                DPadSensitivityProperty.SetValue(value);
            }
        }

        private readonly Property<float> _privateTurnSpeedProperty = new Property<float>();
        public Property<float> TurnSpeedProperty
        {
            get
            {
                return _privateTurnSpeedProperty;
            }
        }
        /// <summary>
        /// Rounded and stored on close, like DPadSensitivity.
        /// </summary>
        public float TurnSpeed
        {
            get
            {
                return TurnSpeedProperty.GetValue();
            }
            set
            {
                TurnSpeedProperty.SetValue(value);
            }
        }

        private readonly Property<float> _privateTurnSwipeSensitivityProperty = new Property<float>();
        public Property<float> TurnSwipeSensitivityProperty
        {
            get
            {
                return _privateTurnSwipeSensitivityProperty;
            }
        }
        /// <summary>
        /// Loaded each time the screen becomes visible. Nothing here writes it back to the settings
        /// data.
        /// </summary>
        public float TurnSwipeSensitivity
        {
            get
            {
                return TurnSwipeSensitivityProperty.GetValue();
            }
            set
            {
                TurnSwipeSensitivityProperty.SetValue(value);
            }
        }

        /// <summary>
        /// Cancels any pending camera-panel timer and detaches the four change handlers, including
        /// the camera handler attached in the constructor. Detaching a handler that was never
        /// attached is harmless, so calling this before Initialize is fine.
        /// </summary>
        public void Dispose()
        {
            _animDisposable.Dispose();
            VisibleProperty.OnChange -= visibleProperty_OnChange;
            DPadSensitivityProperty.OnChange -= dPadSensitivityProperty_OnChange;
            TurnSpeedProperty.OnChange -= turnSpeedProperty_OnChange;
            CameraAngleProperty.OnChange -= cameraAngleProperty_OnChange;
        }
    }
}
