/*
 * Extends the applied-damage event with a veto reason and a flag telling whether the damage was
 * computed. The veto travels as a raw byte under member code 200.
 */
using AqlaSerializer;
using Lite.Events;
using System.Xml.Serialization;
using QuaneRel.InGame;
using QuaneRel.Shared;

namespace QuaneRel.Events.Game
{
    public class DamageEvadedEvent : DamageAppliedEvent
    {

        #region Property Veto (byte)

        [DataMember(Code = (byte)200)]
        public byte VetoCode { get; set; }

        /// <summary>
        /// Not a DataMember, so only VetoCode is serialized. The cast is unchecked, so any byte
        /// passes through, including one that no DamageVetoMode name matches.
        /// </summary>
        public DamageVetoMode Veto
        {
            get
            {
                return (DamageVetoMode)VetoCode;
            }

            set
            {
                VetoCode = (byte)value;
            }
        }

        #endregion

        [DataMember(Code = (byte)199)]
        public bool IsDamageComputed { get; set; }

    }
}
