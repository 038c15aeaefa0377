/*
 * Player settings stored as a protobuf-net contract. Each property is serialized under its fixed
 * ProtoMember number, and those numbers, not the names or the order, identify the fields in stored
 * or sent data. Changing or reusing a number breaks reading data written under the old one.
 */
using ProtoBuf;

namespace UnityClient
{
    [ProtoContract]
    public class SettingsData
    {
        /// <summary>
        /// The serializer uses this parameterless constructor to create an instance before it fills
        /// the members. Any field absent from the data keeps its default of 0 or false.
        /// </summary>
        public SettingsData()
        {
        }


        [ProtoMember(1)]
        public int ControlSensitivity { get; set; }

        [ProtoMember(2)]
        public int ControlTurnSpeed { get; set; }

        [ProtoMember(3)]
        public int CameraAngle { get; set; }

        [ProtoMember(4)]
        public int JoystickType { get; set; }

        [ProtoMember(5)]
        public bool JoystickInversion { get; set; }

        [ProtoMember(6)]
        public bool JoystickAssist { get; set; }

        [ProtoMember(7)]
        public bool JoystickFloat { get; set; }

        [ProtoMember(8)]
        public int JoystickAlternativeMaxTurn { get; set; }

        [ProtoMember(9)]
        public bool MusicOn { get; set; }

        [ProtoMember(10)]
        public bool SoundOn { get; set; }

        [ProtoMember(11)]
        public int NotificationsEnabled { get; set; }

        [ProtoMember(12)]
        public bool UnderAge { get; set; }

        [ProtoMember(13)]
        public int SensitivityMax { get; set; }

        [ProtoMember(14)]
        public bool DpadTwitchy { get; set; }

        [ProtoMember(15)]
        public bool ShowOnlineStatusOn { get; set; }

        [ProtoMember(16)]
        public int PrivacyMode { get; set; }
    }
}
