using System;
using System.Xml.Serialization;

using AqlaSerializer;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;

namespace QuaneRel.InGame
{
    /// <summary>
    /// Contains privated about character and user he is played by and required to build a battle instance.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class PrivateCharacterInfo
    {
        private int[] _selectedAbilities;

        /// <summary>
        /// Character DB Entity.
        /// </summary>
        public Character Character { get; set; }

        /// <summary>
        /// User DB Entity.
        /// </summary>
        public UserService User { get; set; }

        public int[] SelectedAbilities
        {
            // When no value is stored, each read returns a new empty array. Writes into that array
            // are lost, so assign through the setter.
            get { return _selectedAbilities ?? new int[0]; }
            set { _selectedAbilities = value; }
        }

        public int[] SelectedNormalAbilities
        {
            // Returns the same array as SelectedAbilities; nothing is filtered out.
            get { return SelectedAbilities; }
        }

        public bool ReviveIsFree { get; set; }
    }
}
