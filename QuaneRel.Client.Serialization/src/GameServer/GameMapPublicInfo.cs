/*
 * Carries map layout data: the control area center, team bases, flags and allowed class names.
 * Each list is created empty, so a new instance exposes no null lists until a setter assigns null.
 */
namespace QuaneRel.GameServer
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using QuaneRel.Common.Shared.Map;
    using QuaneRel.InGame;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class GameMapPublicInfo
    {
        /// <summary>
        /// XmlIgnore keeps Name out of XmlSerializer output, so after loading XML it has to be set
        /// some other way.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }

        public ControlAreaCenterInfo ControlAreaCenter { get; set; }

        public List<TeamBase> TeamBases
        {
            get
            {
                return this._teamBases;
            }
            set
            {
                this._teamBases = value;
            }
        }

        private List<TeamBase> _teamBases = new List<TeamBase>();

        public List<TeammedPoint> Flags
        {
            get
            {
                return this._flags;
            }
            set
            {
                this._flags = value;
            }
        }

        private List<TeammedPoint> _flags = new List<TeammedPoint>();

        public List<string> AllowedClasses
        {
            get
            {
                return this._allowedClasses;
            }
            set
            {
                this._allowedClasses = value;
            }
        }

        private List<string> _allowedClasses = new List<string>();

        /// <summary>
        /// A separate flag. Nothing here ties it to whether AllowedClasses has any entries.
        /// </summary>
        public bool AllowedClassesEnabled { get; set; }
    }
}
