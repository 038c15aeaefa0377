/*
 * Keeps one shared copy of the player's settings, stored as a serialized string under a single
 * PlayerPrefs key. The first read of SettingsData either deserializes that string or builds
 * defaults from FuseboxxManager and writes them back at once. Later reads return the cached
 * object, which callers change in place before calling Save to serialize, store and flush it. Two
 * helpers return scale factors chosen by exact screen width.
 */
using QuaneRel.Properties;
using QuaneRel.Shared;
using QuaneRel.Client;
using QuaneRel.Client.Serialization;
using QuaneRel.Utils;
using SimpleLogger;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace UnityClient
{
    public class SettingsDataSerializer
    {
        /// <summary>
        /// Created on first access to Instance and reused after that.
        /// </summary>
        private static SettingsDataSerializer _instance;
        /// <summary>
        /// Stays null until SettingsData is first read, so Save has nothing to write before then.
        /// </summary>
        private SettingsData _data;
        private readonly ProtobufSerializer<SettingsData> _serializer = new ProtobufSerializer<SettingsData>();

        /// <summary>
        /// The private constructor means Instance is the only way to get an object.
        /// </summary>
        private SettingsDataSerializer()
        {
        }

        public static SettingsDataSerializer Instance
        {
            get 
            { 
                if (_instance == null)
                    _instance = new SettingsDataSerializer();
                return _instance;
            }
        }

        public SettingsData SettingsData
        {
            get
            {
                // Once loaded, the object is cached, and later changes to PlayerPrefs are not read
                // again.
                if (_data != null)
                    return _data;
                var serializedData = PlayerPrefs.GetString("SettingsSerializableData", string.Empty);
                if (!string.IsNullOrEmpty(serializedData))
                {
                    _data = _serializer.Deserialize(serializedData);
                }
                else
                {
                    // On a first run the defaults are saved straight away, so the next launch
                    // takes the deserialize branch.
                    _data = GetDefaultSettingsSerializableData();
                    Save();
                }

                return _data;
            }
        }

        private SettingsData GetDefaultSettingsSerializableData()
        {
            var settingsData = new SettingsData();

            settingsData.MusicOn = FuseboxxManager.Instance.GetMusicDefault() == 1;
            settingsData.SoundOn =  FuseboxxManager.Instance.GetSoundDefault() == 1; 
            settingsData.NotificationsEnabled = -1;

            settingsData.CameraAngle = CameraDefaultAngle;
            settingsData.JoystickType = FuseboxxManager.Instance.GetJoystickTypeDefault();
            // Floating is on whenever the default joystick type is 0, whatever the float default
            // says.
            settingsData.JoystickFloat = FuseboxxManager.Instance.GetJoystickTypeDefault() == 0 || FuseboxxManager.Instance.GetJoystickFloatDefault() == 1;
            // Because % binds tighter than -, this reads 1 - (type % 2) == 1. A type of 2 gives 1
            // - 0 = 1, so true. A type of 1 gives 0, so false. A type of -1 gives 1 - (-1) = 2, so
            // false.
            settingsData.DpadTwitchy = 1-FuseboxxManager.Instance.GetJoystickTypeDefault() % 2 == 1;
            settingsData.JoystickInversion = FuseboxxManager.Instance.GetJoystickInversionDefault() == 1;
            settingsData.JoystickAssist = FuseboxxManager.Instance.GetJoystickAssistDefault() == 1;
            
            settingsData.SensitivityMax = 10;
            settingsData.ControlSensitivity = FuseboxxManager.Instance.GetControlSensitivity();
            settingsData.ControlTurnSpeed = FuseboxxManager.Instance.GetControlTurnSpeed();
            settingsData.JoystickAlternativeMaxTurn = 80;
            
            // Other Options
            settingsData.ShowOnlineStatusOn = true;
            settingsData.PrivacyMode = FuseboxxManager.Instance.GetPrivacyMode();
            
            Logger.Log<Options.SettingsContext>(
                $"Get Default Settings: " +
                $"<music> {settingsData.MusicOn}, <sound> {settingsData.SoundOn}, <notif> {settingsData.NotificationsEnabled}, "
                + $"<camAngle> {settingsData.CameraAngle}, <dpadType> {settingsData.JoystickType}, <dpadFloat> {settingsData.JoystickFloat}, <dpadTwitchy> {settingsData.DpadTwitchy}, <dpadInverse> {settingsData.JoystickInversion}, <dpadAssist> {settingsData.JoystickAssist}, "
                + $"<sensMax> {settingsData.SensitivityMax}, <sensValue> {settingsData.ControlSensitivity}, <turnSpeed> {settingsData.ControlTurnSpeed}, "
                + $"<onlineStatus> {settingsData.ShowOnlineStatusOn}, <privacyMode> {settingsData.PrivacyMode}", false);
                
            return settingsData;
        }

        /// <summary>
        /// Keeps the default angle within 0 to 25, so 40 becomes 25 and -5 becomes 0.
        /// </summary>
        public int CameraDefaultAngle => Mathf.Clamp(FuseboxxManager.Instance.GetCameraDefaultAngle(), 0, 25);

        public void Save()
        {
            // This happens if Save runs before SettingsData has been read.
            if (_data == null)
            {
                Logger.Log<Options.SettingsContext>(Logger.Level.Error, "can't save settings: data == null", false);
                Debug.LogError("SettingsDataSerializer -> Save, data == null");
                return;
            }

            var serializedData = _serializer.Serialize(_data);
            PlayerPrefs.SetString("SettingsSerializableData", serializedData);
            // Writes to storage at once, so a crash right after Save does not lose the change.
            PlayerPrefs.Save();
            
            Logger.Log<Options.SettingsContext>("Save Settings: " +
                                                $"<music> {_data.MusicOn}, <sound> {_data.SoundOn}, <notif> {_data.NotificationsEnabled}," +
                                                $" <camAngle> {_data.CameraAngle}, <dpadType> {_data.JoystickType}, <dpadFloat> {_data.JoystickFloat}, <dpadTwitchy> {_data.DpadTwitchy}, <dpadInverse> {_data.JoystickInversion}, <dpadAssist> {_data.JoystickAssist}," +
                                                $" <sensMax> {_data.SensitivityMax}, <sensValue> {_data.ControlSensitivity}, <turnSpeed> {_data.ControlTurnSpeed}", false);
        }

        /// <summary>
        /// Only exact widths match. A width of 1024 gives 2.4183671, a width of 2048 gives
        /// 2.9693878, and any other width, including those tested for 1, keeps the starting value
        /// of 1.
        /// </summary>
        public float CalcDeviceSensitivityScale()
        {
            float scale = 1f;
            if (Screen.width == 960 || Screen.width == 1136 || Screen.width == 1334)
                scale = 1f;
            if (Screen.width == 1920)
                scale = 1f;
            if (Screen.width == 1024)
                scale = 2.4183671f;
            if (Screen.width == 2048)
                scale = 2.9693878f;

            return scale;

        }

        /// <summary>
        /// Works like the sensitivity scale: widths 1024 and 2048 give 0.85, and every other width
        /// gives 1.
        /// </summary>
        public float CalcDeviceTurnSpeedScale()
        {
            float scale = 1f;
            if (Screen.width == 960 || Screen.width == 1136 || Screen.width == 1334)
                scale = 1f;
            if (Screen.width == 1920)
                scale = 1f;
            if (Screen.width == 1024)
                scale = 0.85f;
            if (Screen.width == 2048)
                scale = 0.85f;
            return scale;
        }
    }
}
