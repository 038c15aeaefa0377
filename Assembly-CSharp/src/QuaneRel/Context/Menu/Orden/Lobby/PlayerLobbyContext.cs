/*
 * Holds one player's lobby data (nickname, level, ping, fps and character sprite) as bindable
 * EZData properties. The constructor seeds only the nickname, from a PublishedInfo; the other
 * values are left for callers to assign through the public setters. Each value has two public
 * members: a Property object for binding, and a plain accessor that reads and writes through that
 * same object, so both see one shared value.
 */
using System;
using UnityClient.Entities.UserInfo;
using static QuaneRel.Db.Model.Entities.User;

namespace QuaneRel.Context.Menu.Orden.Lobby
{
    public class PlayerLobbyContext : EZData.Context
    {
        /// <summary>
        /// Kept from the constructor, where only its Nickname is read.
        /// </summary>
        private readonly PublishedInfo _userPublishedInfo;

        #region Properties

        /// <summary>
        /// Backing fields: each public ...Property getter returns one of these same instances,
        /// never a new one.
        /// </summary>
        private readonly EZData.Property<string> _privateNicknameProperty = new EZData.Property<string>();
        private readonly EZData.Property<IUserLevel> _privateLevelProperty = new EZData.Property<IUserLevel>();
        private readonly EZData.Property<int> _privatePingProperty = new EZData.Property<int>();
        private readonly EZData.Property<int> _privateFpsProperty = new EZData.Property<int>();
        private readonly EZData.Property<string> _privateCharacterSpriteProperty = new EZData.Property<string>();

        #endregion

        #region ViewModel Properties Generated

        public PlayerLobbyContext(PublishedInfo userPublishedInfo)
        {
            _userPublishedInfo = userPublishedInfo;

            // A null argument throws NullReferenceException here. The nickname is copied once, so
            // later changes to the PublishedInfo do not reach this context unless Nickname is set
            // again.
            Nickname = _userPublishedInfo.Nickname;
        }

        #region Nickname

        public EZData.Property<System.String> NicknameProperty { get { return _privateNicknameProperty; } }

        public System.String Nickname { get { return NicknameProperty.GetValue(); } set { NicknameProperty.SetValue(value, false); } }

        #endregion // Nickname

        #region Level

        public EZData.Property<IUserLevel> LevelProperty { get { return _privateLevelProperty; } }

        public IUserLevel Level { get { return LevelProperty.GetValue(); } set { LevelProperty.SetValue(value, false); } }

        #endregion // Level

        #region Ping

        public EZData.Property<System.Int32> PingProperty { get { return _privatePingProperty; } }

        public System.Int32 Ping { get { return PingProperty.GetValue(); } set { PingProperty.SetValue(value, false); } }

        #endregion // Ping

        #region Fps

        public EZData.Property<System.Int32> FpsProperty { get { return _privateFpsProperty; } }

        public System.Int32 Fps { get { return FpsProperty.GetValue(); } set { FpsProperty.SetValue(value, false); } }

        #endregion // Fps

        #region CharacterSprite

        public EZData.Property<System.String> CharacterSpriteProperty { get { return _privateCharacterSpriteProperty; } }

        public System.String CharacterSprite { get { return CharacterSpriteProperty.GetValue(); } set { CharacterSpriteProperty.SetValue(value, false); } }

        #endregion // CharacterSprite

        #endregion // ViewModel Properties Generated
    }
}
