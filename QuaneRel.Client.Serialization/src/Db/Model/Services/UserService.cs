/*
 * UserService wraps a User entity and adds lookups for its characters, abilities and items, plus
 * per-user arrays of challenges and tournament rewards. Nearly every member reads DbEntity, so it
 * must be set, through the constructor or the property, before use. Item lookups keep two caches,
 * one by unique id and one by static item id, and each cached hit is checked against the user's
 * current items before it is reused. Equality, hashing and the implicit conversion to User all
 * follow the wrapped entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AqlaSerializer;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;

// ReSharper disable once CheckNamespace
namespace QuaneRel.Db.Model.Services
{
    [Serializable, SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class UserService
    {
        public bool HasCountrySpecified
        {
            get
            {
                // Null, empty and the "XX" placeholder all count as no country.
                return !String.IsNullOrEmpty(DbEntity.Country) && DbEntity.Country != "XX";
            }
        }

        private User _dbEntity;

        public int Id { get { return DbEntity.Id; } }

        public User DbEntity
        {
            get { return _dbEntity; }
            set { _dbEntity = value; }
        }

        /// <summary>
        /// Per-instance caches that nothing in this class clears; entries are checked again on
        /// every read instead.
        /// </summary>
        private readonly Dictionary<int, UserItem> _itemByUniqueIdCache = new Dictionary<int, UserItem>();
        private readonly Dictionary<int, UserItem> _itemByInfoIdCache = new Dictionary<int, UserItem>();

        public UserService() {}

        public UserService(User dbEntity)
        {
            _dbEntity = dbEntity;
        }

        private UserChallengeData[] _challenges;
        private int _todayAddedChallengesCount;

        /// <summary>
        /// Empty array means nothing.
        /// </summary>
        /// <value>The challenges.</value>
        public UserChallengeData[] Challenges
        {
            // A null backing array reads as a new empty array on each call, so this getter does
            // not return null.
            get { return _challenges ?? new UserChallengeData[0]; }
            set { _challenges = value; }
        }

        public int TodayAddedChallengesCount
        {
            get { return _todayAddedChallengesCount; }
            set { _todayAddedChallengesCount = value; }
        }

        private UserTournamentNewRewards[] _tournamentRewards;
        public UserTournamentNewRewards[] TournamentRewards
        {
            // Same null-to-empty rule as Challenges.
            get { return _tournamentRewards ?? new UserTournamentNewRewards[0]; }
            set { _tournamentRewards = value; }
        }

        public Character TryGetCharacterByUniqueId(int id)
        {
            // Linear search that returns the first character with the id, or null when none has
            // it.
            return DbEntity.Characters.FirstOrDefault(character => character.Id == id);
        }

        public Character TryGetCharacterByClass(int id)
        {
            // Matches on the class id in PublicInfo; if several characters share a class, the
            // first in enumeration order wins.
            return DbEntity.Characters.FirstOrDefault(character => character.PublicInfo.ClassId == id);
        }

        public Character TryGetCharacterByClass(CharacterClass info)
        {
            return TryGetCharacterByClass(info.Id);
        }

        public UserAbility TryGetAbilityByUniqueId(int id)
        {
            return DbEntity.Abilities.FirstOrDefault(a => a.Id == id);
        }

        public UserAbility TryGetAbilityByInfo(int id)
        {
            return DbEntity.Abilities.FirstOrDefault(a => a.AbilityId == id);
        }

        public UserAbility TryGetAbilityByInfo(Ability info)
        {
            return TryGetAbilityByInfo(info.Id);
        }

        public UserItem TryGetUserItemByUniqueId(int id)
        {
            UserItem result;

            // A cached entry is reused only when it is present, non-null and still in
            // DbEntity.Items; otherwise the items are searched and the result, even null, is
            // stored. Example: item 42 is cached and then removed from the user, so the next call
            // finds it missing, searches again and caches null.
            if (!_itemByUniqueIdCache.TryGetValue(id, out result) || result == null || !DbEntity.Items.Contains(result))
                _itemByUniqueIdCache[id] =
                    result =
                        DbEntity.Items.
                        FirstOrDefault(it => it.Id == id);

            return result;
        }

        public UserItem TryGetUserItemByInfo(int id)
        {
            UserItem result;

            // Same scheme keyed by ItemInfoId, so the first item with that static id is the one
            // cached.
            if (!_itemByInfoIdCache.TryGetValue(id, out result) || result == null || !DbEntity.Items.Contains(result))
                _itemByInfoIdCache[id] =
                    result =
                        DbEntity.Items.
                        FirstOrDefault(it => it.ItemInfoId == id);

            return result;
        }

        public UserItem TryGetUserItemByInfo(Item info)
        {
            return TryGetUserItemByInfo(info.Id);
        }

        public override bool Equals(object obj)
        {
            var serv = obj as UserService;

            // Compares the wrapped entities, not the service instances.
            return serv != null && serv.DbEntity.Equals(_dbEntity);
        }

        public override int GetHashCode()
        {
            // The hash follows DbEntity, matching Equals, so equal services hash alike.
            return _dbEntity != null ? _dbEntity.GetHashCode() : 0;
        }

        /// <summary>
        /// A null service converts to a null User; otherwise the conversion returns the same
        /// wrapped entity.
        /// </summary>
        public static implicit operator User(UserService service)
        {
            return service != null ? service.DbEntity : (User)null;
        }

        public override string ToString()
        {
            return DbEntity.ToString();
        }
    } // class UserService
} // namespace QuaneRel.Db.Model.Services
