using System;
using System.Xml.Serialization;
using AqlaSerializer;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.InGame
{
    /// <summary>
    /// Contains publicated information which is only need to build a visual instance of character.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class PublicCharacterInfo
    {
        private int[] _selectedAbilities;

        /// <summary>
        /// There is no parameterless constructor, so anything that creates this type needs the
        /// discriminator.
        /// </summary>
        public PublicCharacterInfo(int matchingDescriminator)
        {
            MatchingDescriminator = matchingDescriminator;
        }

        /// <summary>
        /// Publicated information about <see cref="Character"/>.
        /// </summary>
        public CharacterPublicInfoHolder Character { get; set; }
        /// <summary>
        /// Publicated information about user the character is played by.
        /// </summary>
        public Db.Model.Entities.User.PublishedInfo User { get; set; }
        /// <summary>
        /// User (or character?) selected abilities.
        /// </summary>
        public int[] SelectedAbilities
        {
            // When no value is stored, each read returns a new empty array. Writes into that array
            // are lost.
            get { return _selectedAbilities ?? new int[0]; }
            set { _selectedAbilities = value; }
        }

        public Db.Model.Entities.Guild.PublishedInfo Guild { get; set; }

        /// <summary>
        /// because results must be ordered
        /// </summary>
        public int MatchingDescriminator { get; set; }

        public override string ToString()
        {
            // Throws if User is null; only a null Nickname falls back to "Guest".
            return User.Nickname ?? "Guest";
        }
    }
}
