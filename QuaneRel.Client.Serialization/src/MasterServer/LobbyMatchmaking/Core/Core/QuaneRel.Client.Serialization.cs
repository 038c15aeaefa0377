/*
 * Holds data types that the client serialization model carries for matchmaking, challenges, daily
 * bonuses, sign-in arguments and cheat requests, plus dictionary, enumerable and read-only
 * collection helpers. AbilityBalance adds ability cards to a user. Each public entry point
 * (ApplyAddCardsMany, AddAbilityCard, ApplyAddCards) passes down to ApplyAddCard, which edits or
 * appends a UserAbility and wraps it in an AddCardsResult. Universal abilities are fanned out to
 * every ability with the same name. GetAbilitiesInTier builds ability id lists from chest tier
 * card weights and keeps them in a cache guarded by one lock.
 */
namespace QuaneRel.MasterServer.LobbyMatchmaking.Core.Core
{
    using System;
    using AqlaSerializer;
    /// <summary>
    /// Matchmaking filter of a map, a set of game modes and preferred server names, kept as a value
    /// type so copies do not share the struct itself (the arrays inside are still shared
    /// references).
    /// </summary>
    [SerializableType(ModelId = AModelId.Client)]
    public struct LobbyMatchmakingPropertiesValue
    {
        public QuaneRel.Db.Model.Entities.Static.Map Map { get; set; }
        public QuaneRel.InGame.GameMode[] GameTypes { get; set; }
        public string[] PreferredServers { get; set; }
        /// <summary>
        /// Chaining to this() zero-initializes the struct first, which lets the auto-property
        /// setters run before every field has been assigned.
        /// </summary>
        public LobbyMatchmakingPropertiesValue(QuaneRel.InGame.GameMode[] gameTypes, QuaneRel.Db.Model.Entities.Static.Map map, string[] preferredServers)
            : this()
        {
            GameTypes = gameTypes;
            Map = map;
            PreferredServers = preferredServers;
        }
        public override string ToString()
        {
            // The tripled braces print the map inside literal braces, so a map that formats as X
            // shows as "map {X}"; both arrays go through the shared debug formatter with the same
            // arguments.
            return string.Format("Matchmaking: map {{{0}}} with {1} on {2}",
                Map,
                QuaneRel.Shared.DebugFormatterExtensions.DebugFormat(GameTypes, 2000, true),
                QuaneRel.Shared.DebugFormatterExtensions.DebugFormat(PreferredServers, 2000, true));
        }
    }
    /// <summary>
    /// Closes the generic Container over the matchmaking value, giving it a non-generic type marked
    /// for the client serialization model.
    /// </summary>
    [SerializableType(ModelId = AModelId.Client)]
    public class ContainerOfLobbyMatchmakingPropertiesValue : QuaneRel.Db.Model.Container<LobbyMatchmakingPropertiesValue>
    {
        public ContainerOfLobbyMatchmakingPropertiesValue() { }
    }
}
namespace QuaneRel.MasterServer.SmartChallenges.Triggers
{
    using System;
    using AqlaSerializer;
    /// <summary>
    /// Base trigger type that carries only the meaning of an event argument.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class SmartChallengeTriggerBase
    {
        public QuaneRel.MasterServer.SmartChallenges.EventParameterMeaning ArgumentMeaning { get; set; }
        public SmartChallengeTriggerBase() { }
    }
}
namespace QuaneRel.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using AqlaSerializer;
    using Iesi.Collections.Generic;
    using QuaneRel.Db.Model;
    using QuaneRel.Db.Model.ChallengeSettings;
    using QuaneRel.Db.Model.Entities;
    using QuaneRel.Shared;
    /// <summary>
    /// Value-based comparison helpers for untyped and generic dictionaries, plus bulk insertion.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns true when every key of hashtable is in target with an equal value; null values
        /// match only null. An empty source is a subset of anything, and a larger source can never
        /// be one, so both cases return before the loop.
        /// </summary>
        public static bool IsSubsetOf(this Dictionary<object, object> hashtable, Dictionary<object, object> target)
        {
            if (hashtable.Count == 0)
                return true;
            if (hashtable.Count > target.Count)
                return false;
            foreach (KeyValuePair<object, object> pair in hashtable)
            {
                object targetValue;
                if (!target.TryGetValue(pair.Key, out targetValue))
                    return false;
                if (pair.Value != null)
                {
                    // The value's own Equals decides, so a boxed 1 and a boxed 1L are not equal,
                    // while two strings with the same text are.
                    if (!pair.Value.Equals(targetValue))
                        return false;
                }
                else if (targetValue != null)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Two dictionaries are equal when they have the same count and every key of h1 maps in h2
        /// to an equal value; the count check first means the one-way loop is enough, since equal
        /// counts plus all h1 keys found leaves no extra key in h2.
        /// </summary>
        public static bool Equals(Dictionary<object, object> h1, Dictionary<object, object> h2)
        {
            if (h1.Count != h2.Count)
                return false;
            foreach (KeyValuePair<object, object> pair in h1)
            {
                if (!h2.ContainsKey(pair.Key))
                    return false;
                object otherValue = h2[pair.Key];
                if (pair.Value != null && otherValue != null)
                {
                    if (!pair.Value.Equals(otherValue))
                        return false;
                }
                else if (pair.Value != null || otherValue != null)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Each entry is hashed on its own and the entry hashes are combined with xor, so two
        /// dictionaries that are equal by Equals above hash the same whatever the insertion order.
        /// </summary>
        public static int GetHashCode(Dictionary<object, object> h)
        {
            if (h.Count == 0)
                return 0;
            int hash = 0;
            foreach (KeyValuePair<object, object> pair in h)
            {
                int keyHash = pair.Key.GetHashCode();
                int entryHash = keyHash;
                int valueHash = pair.Value == null ? 0 : pair.Value.GetHashCode();
                // Mixes the key hash with shifted copies of itself plus the value hash; for key
                // hash 4 and value hash 1, (4 << 5) + (4 >> 2) + 1 = 130, and 4 ^ 130 = 134.
                entryHash ^= (entryHash << 5) + (entryHash >> 2) + valueHash;
                hash ^= entryHash;
            }
            return hash;
        }
        /// <summary>
        /// Generic twin of the untyped IsSubsetOf with the same rules; for value-type TValue the
        /// null branch is never taken, and Equals runs on the boxed value.
        /// </summary>
        public static bool IsSubsetOf<TKey, TValue>(this Dictionary<TKey, TValue> dict, Dictionary<TKey, TValue> target)
        {
            if (dict.Count == 0)
                return true;
            if (dict.Count > target.Count)
                return false;
            foreach (KeyValuePair<TKey, TValue> pair in dict)
            {
                TValue targetValue;
                if (!target.TryGetValue(pair.Key, out targetValue))
                    return false;
                if (pair.Value != null)
                {
                    if (!pair.Value.Equals(targetValue))
                        return false;
                }
                else if (targetValue != null)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// IDictionary.Add throws on a key already present, and the pairs added before that key
        /// stay in the dictionary.
        /// </summary>
        public static void AddRange<K, V>(this IDictionary<K, V> dictionary, IEnumerable<KeyValuePair<K, V>> other)
        {
            foreach (KeyValuePair<K, V> pair in other)
                dictionary.Add(pair.Key, pair.Value);
        }
    }
    /// <summary>
    /// Bundles an ability's database entity with either its normal settings or its passive buff
    /// settings; each constructor sets DbEntity and just one of the two, leaving the other null.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class ComplexAbilitySettings
    {
        public QuaneRel.Db.Model.AbilitySettings.BasicAbilitySettings Normal { get; set; }
        public QuaneRel.Db.Model.BuffSettings.BasicBuffSettings[] Passive { get; set; }
        public QuaneRel.Db.Model.Entities.Static.Ability DbEntity { get; set; }
        public ComplexAbilitySettings(QuaneRel.Db.Model.Entities.Static.Ability dbEntity, QuaneRel.Db.Model.BuffSettings.BasicBuffSettings[] passive)
        {
            DbEntity = dbEntity;
            Passive = passive;
        }
        public ComplexAbilitySettings(QuaneRel.Db.Model.Entities.Static.Ability dbEntity, QuaneRel.Db.Model.AbilitySettings.BasicAbilitySettings normal)
        {
            Normal = normal;
            DbEntity = dbEntity;
        }
        public ComplexAbilitySettings() { }
    }
    /// <summary>
    /// Computes daily and come-back rewards; the three reward methods share one calculation that
    /// clamps non-positive bases to 0 and otherwise returns the base unchanged.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class DailyBonusCalculator
    {
        public float DailyBonusRewardProgressionK { get; set; }
        public int CalculateCoins(int baseValue, int playerLevel) => CalculateReward(baseValue, playerLevel);
        public int CalculateGold(int baseValue, int playerLevel) => CalculateReward(baseValue, playerLevel);
        public int CalculateXP(int baseValue, int playerLevel) => CalculateReward(baseValue, playerLevel);
        int CalculateReward(int baseValue, int playerLevel) => baseValue <= 0 ? 0 : baseValue;
        public float ComeBackBonusA { get; set; }
        /// <summary>
        /// Divides in floating point and truncates toward zero: sum 100, passedDays 5 and
        /// ComeBackBonusA 2 give 100 / 10 = 10.
        /// </summary>
        public int CalculateComeBackBonus(int sum, int passedDays) => (int)(sum / (passedDays * ComeBackBonusA));
        public DailyBonusCalculator() { }
    }
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Copies the sequence into a new set, so duplicate items collapse to one entry.
        /// </summary>
        public static HashedSet<T> ToHashedSet<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            var set = new HashedSet<T>();
            foreach (T item in source)
                set.Add(item);
            return set;
        }
        public static void ForEachElement<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (action == null)
                throw new ArgumentNullException("action");
            foreach (T item in source)
                action(item);
        }
        /// <summary>
        /// Lazily walks a chain from node, calling next on each item; without a predicate it stops
        /// at default(T), so for an int start of 3 and next x =&gt; x - 1 it yields 3, 2, 1 and
        /// stops at 0. The null checks are not run until enumeration starts.
        /// </summary>
        public static IEnumerable<T> EnumerateLinked<T>(this T node, Func<T, T> next, Predicate<T> @while = null)
        {
            T current = node;
            while (@while == null ? !object.Equals(current, default(T)) : @while(current))
            {
                yield return current;
                current = next(current);
            }
        }
        /// <summary>
        /// Adds value to the count under key, inserting the key when absent; with {a: 2}, adding 3
        /// to a gives {a: 5}. Returns the same dictionary so calls can be chained.
        /// </summary>
        public static IDictionary<Tkey, int> AdUpdateInt<Tkey>(this IDictionary<Tkey, int> self, Tkey key, int value)
        {
            if (self == null)
                throw new InvalidOperationException("Input dictionary cannot be null!");
            if (key == null)
                throw new InvalidOperationException("Input key cannot be null!");
            if (self.ContainsKey(key))
                self[key] += value;
            else
                self.Add(key, value);
            return self;
        }
    }
    /// <summary>
    /// Carries the signed identity fields a client sends for platform sign-in. The constructor
    /// takes playerId and timestamp first and publicKeyUrl last, an order unlike the properties, so
    /// positional callers must follow the parameter list.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class GameCenterAuthArgs
    {
        public string PublicKeyUrl { get; set; }
        public string PlayerId { get; set; }
        public string BundleId { get; set; }
        public string Signature { get; set; }
        public string Salt { get; set; }
        public ulong Timestamp { get; set; }
        public GameCenterAuthArgs(string playerId, ulong timestamp, string bundleId, string signature, string salt, string publicKeyUrl)
        {
            BundleId = bundleId;
            PlayerId = playerId;
            PublicKeyUrl = publicKeyUrl;
            Salt = salt;
            Signature = signature;
            Timestamp = timestamp;
        }
        public GameCenterAuthArgs() { }
    }
    /// <summary>
    /// Marker attribute with no data; usable once per class or property and not inherited by
    /// subclasses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class IgnoreDbMappingAttribute : Attribute
    {
        public IgnoreDbMappingAttribute() { }
    }
    /// <summary>
    /// Per-match counter changes keyed by challenge id; the field starts as an empty dictionary, so
    /// a new instance never has a null map until the setter assigns one.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class MatchUserChallengeChanges
    {
        public Dictionary<int, int> UserChallengeCounters
        {
            get { return _userChallengeCounters; }
            set { _userChallengeCounters = value; }
        }
        Dictionary<int, int> _userChallengeCounters = new Dictionary<int, int>();
        public MatchUserChallengeChanges() { }
    }
    /// <summary>
    /// Same shape as MatchUserChallengeChanges, keyed by smart challenge id.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class MatchUserSmartChallengeChanges
    {
        public Dictionary<int, int> UserSmartChallengeCounters
        {
            get { return _userSmartChallengeCounters; }
            set { _userSmartChallengeCounters = value; }
        }
        Dictionary<int, int> _userSmartChallengeCounters = new Dictionary<int, int>();
        public MatchUserSmartChallengeChanges() { }
    }
    /// <summary>
    /// Read-only view over a collection held by reference, so changes made through the wrapped
    /// collection show through; every mutating member throws NotSupportedException.
    /// </summary>
    public class RealReadOnlyCollection<T> : ICollection<T>, ICollection
    {
        readonly ICollection<T> _collection;
        /// <summary>
        /// A private lock object of the view's own, not the wrapped collection's; IsSynchronized
        /// stays false.
        /// </summary>
        readonly object _syncRoot;
        const string NotSupportedMessage = "Collection is read only";
        public RealReadOnlyCollection(ICollection<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            _collection = collection;
            _syncRoot = new object();
        }
        public IEnumerator<T> GetEnumerator() => _collection.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Add(T item)
        {
            throw new NotSupportedException(NotSupportedMessage);
        }
        public void Clear()
        {
            throw new NotSupportedException(NotSupportedMessage);
        }
        public bool Contains(T item) => _collection.Contains(item);
        public void CopyTo(T[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }
        public bool Remove(T item)
        {
            throw new NotSupportedException(NotSupportedMessage);
        }
        /// <summary>
        /// The cast requires a T[]; any other Array type throws InvalidCastException before
        /// copying.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            _collection.CopyTo((T[])array, index);
        }
        public int Count { get { return _collection.Count; } }
        public object SyncRoot { get { return _syncRoot; } }
        public bool IsSynchronized { get { return false; } }
        public bool IsReadOnly { get { return true; } }
    }
    /// <summary>
    /// Pairs a user's challenge state with its settings; the two computed flags are left out of
    /// client serialization and need both properties set before reading.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class UserChallengeData
    {
        [NonSerializableMember(ModelId = AModelId.Client)]
        public bool CanBeCollected
        {
            // Collectable once the counter has reached the target and the challenge is not yet
            // removed: a counter of 5 against a target of 5 is collectable, 4 is not.
            get { return !UserChallenge.IsRemoved && !(UserChallenge.Counter < ChallengeSettings.DbEntity.Counter); }
        }
        [NonSerializableMember(ModelId = AModelId.Client)]
        public bool IsCollected
        {
            // A removed challenge counts as collected, so IsCollected and CanBeCollected are never
            // both true.
            get { return UserChallenge.IsRemoved; }
        }
        public UserChallenge UserChallenge { get; set; }
        public ChallengeFullSettings ChallengeSettings { get; set; }
        public UserChallengeData() { }
        public override string ToString() => string.Format("UserChallengeData of {{{0}}}, state {{{1}}}", ChallengeSettings, UserChallenge);
    }
    /// <summary>
    /// Marker attribute with no data, with the same usage limits as IgnoreDbMappingAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class XmlSerializedDbMappingAttribute : Attribute
    {
        public XmlSerializedDbMappingAttribute() { }
    }
    class Dummies
    {
        public Dummies() { }
    }
}
namespace QuaneRel.Common.Cheats
{
    using System;
    using AqlaSerializer;
    /// <summary>
    /// Adds Xp to the character class ClassId; AddRequiredTiers starts true in both constructors
    /// through its initializer.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class AddCharacterXpCheat : CheatBase
    {
        public int ClassId { get; set; }
        public int Xp { get; set; }
        public bool AddRequiredTiers { get; set; } = true;
        public AddCharacterXpCheat(int classId, int xp)
        {
            ClassId = classId;
            Xp = xp;
        }
        public AddCharacterXpCheat() { }
    }
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class AddUserXpCheat : CheatBase
    {
        public int Xp { get; set; }
        public AddUserXpCheat() { }
        public AddUserXpCheat(int xp)
        {
            Xp = xp;
        }
    }
    /// <summary>
    /// Carries coin and gold amounts for a money change request.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class ChangeMoneyCheat : CheatBase
    {
        public int Coins { get; set; }
        public int Gold { get; set; }
        public ChangeMoneyCheat() { }
        public ChangeMoneyCheat(int coins, int gold)
        {
            Coins = coins;
            Gold = gold;
        }
    }
    /// <summary>
    /// Common abstract base that lets every cheat request be handled through one serializable type.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public abstract class CheatBase
    {
        protected CheatBase() { }
    }
    /// <summary>
    /// Describes a chest to create either by chest type id or by the daily and victorious flags;
    /// each constructor sets only its own fields, leaving the rest at their defaults.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class ChestCreateCheat : CheatBase
    {
        public int ChestTypeId { get; set; }
        public int Rating { get; set; }
        public bool IsDaily { get; set; }
        public bool IsVictorious { get; set; }
        public bool IsAutoOpened { get; set; }
        public ChestCreateCheat() { }
        public ChestCreateCheat(int chestTypeId, int rating, bool isAutoOpened = false)
        {
            ChestTypeId = chestTypeId;
            Rating = rating;
            IsAutoOpened = isAutoOpened;
        }
        public ChestCreateCheat(bool isDaily, bool isVictorious, int rating, bool isAutoOpened = false)
        {
            IsVictorious = isVictorious;
            IsDaily = isDaily;
            Rating = rating;
            IsAutoOpened = isAutoOpened;
        }
    }
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class RefillPotionsCheat : CheatBase
    {
        public RefillPotionsCheat() { }
    }
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class SetRatingCheat : CheatBase
    {
        public int Rating { get; set; }
        public SetRatingCheat(int rating)
        {
            Rating = rating;
        }
        public SetRatingCheat() { }
    }
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class SetVipRankCheat : CheatBase
    {
        public int Rank { get; set; }
        public SetVipRankCheat() { }
        public SetVipRankCheat(int rank)
        {
            Rank = rank;
        }
    }
    /// <summary>
    /// Requests a tier by id; the parameterized constructor rejects ids below 1 with an exception,
    /// while the parameterless one leaves TierId at 0.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class TierCheat : CheatBase
    {
        public int TierId { get; set; }
        public TierCheat() { }
        public TierCheat(int tierId = 1)
        {
            if (tierId < 1)
                throw new ArgumentNullException("tierId", string.Format("Invalid TierId {0}", tierId));
            TierId = tierId;
        }
    }
}
namespace QuaneRel.Common.GameBalance
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AqlaSerializer;
    using ExitGames.Logging;
    using QuaneRel.Common.GameBalance.Shared;
    using QuaneRel.Db.Model.Entities;
    using QuaneRel.Db.Model.Entities.Static;
    /// <summary>
    /// Kill tally of one actor and user on a team; ToString labels the fields a, u, c and t in that
    /// order.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Client)]
    public class KingKillerPtk
    {
        public int ActorNr { get; set; }
        public int UserId { get; set; }
        public int Count { get; set; }
        public byte TeamId { get; set; }
        public override string ToString() => string.Format("KingKillerPtk a:{0}, u:{1}, c:{2}, t:{3}", ActorNr, UserId, Count, TeamId);
        public KingKillerPtk() { }
    }
    /// <summary>
    /// Applies card grants to a user's abilities and lists the abilities obtainable up to a chest
    /// tier, using balance data read once at construction.
    /// </summary>
    public class AbilityBalance
    {
        static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        readonly IBalanceData _sd;
        /// <summary>
        /// Ids of every ability flagged universal, built once in the constructor so
        /// GetAbilitiesInTier can test membership without reloading entities.
        /// </summary>
        readonly HashSet<int> _universalAbilities;
        readonly object _syncTierRarityAbilityCountCache = new object();
        /// <summary>
        /// Cache from tier id to rarity id to the ability id list built for that pair.
        /// </summary>
        readonly Dictionary<int, Dictionary<int, List<int>>> _tierRarityAbilityCountCache = new Dictionary<int, Dictionary<int, List<int>>>();
        public AbilityBalance(IBalanceData staticDataReadOnce)
        {
            if (staticDataReadOnce == null)
                throw new ArgumentNullException("staticDataReadOnce");
            _sd = staticDataReadOnce;
            _universalAbilities = new HashSet<int>();
            _sd.Abilities.Values
                .Where(a => a.DbEntity.IsUniversal)
                .ForEachElement(a => _universalAbilities.Add(a.DbEntity.Id));
        }
        public AddCardsResult ApplyAddCards(User user, Ability ability, int count, bool reset = false)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (ability == null)
                throw new ArgumentNullException(string.Format("User {0} got wrong {1}", user, nameof(ability)));
            if (count < 0)
                throw new ArgumentOutOfRangeException(string.Format("User {0} got wrong {1} for {2}", user, nameof(count), ability));
            _log.Debug(string.Format("Add {0} cards for ability {1}, user {2}, reset {3}", count, ability, user, reset));
            // A universal grant goes to every ability sharing the name, and the caller gets back
            // only the result for the id it asked for.
            if (ability.IsUniversal)
            {
                IList<AddCardsResult> results = ApplyAddUniversalCard(user, ability, count, reset);
                _log.Debug(string.Format("Was added {0} universal abilities for abilityId {1}.", results.Count, ability.Id));
                return results.First(r => r.UserAbility.AbilityId == ability.Id);
            }
            return ApplyAddCard(user, ability, count, reset);
        }
        IList<AddCardsResult> ApplyAddUniversalCard(User user, Ability ability, int count, bool reset = false)
        {
            IList<AddCardsResult> results = new List<AddCardsResult>();
            // Name equality, not the universal flag, picks the abilities that receive the cards.
            foreach (var settings in _sd.Abilities.Values.Where(a => a.DbEntity.Name == ability.Name))
                results.Add(ApplyAddCard(user, settings.DbEntity, count, reset));
            return results;
        }
        /// <summary>
        /// With reset the user's card count is set to count, otherwise count is added: 3 cards plus
        /// 2 gives 5, while reset with 2 gives 2. A missing ability is created with count cards and
        /// appended, and WasNewAbilityAdded reports which path ran.
        /// </summary>
        AddCardsResult ApplyAddCard(User user, Ability ability, int count, bool reset = false)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            UserAbility userAbility = user.Abilities.FirstOrDefault(x => x.AbilityId == ability.Id);
            if (userAbility != null)
            {
                if (reset)
                    userAbility.Cards = count;
                else
                    userAbility.Cards += count;
                return new AddCardsResult(userAbility, false);
            }
            userAbility = new UserAbility(ability) { Cards = count };
            user.Abilities.Add(userAbility);
            return new AddCardsResult(userAbility, true);
        }
        /// <summary>
        /// Grants each ability id in the map its card count; ids not found in the balance data
        /// produce invalid results, which are dropped from the returned list.
        /// </summary>
        public IList<AddCardsResult> ApplyAddCardsMany(User user, IDictionary<int, int> abilities, bool reset = false)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (abilities == null)
                throw new ArgumentNullException("abilities");
            IList<AddCardsResult> results = new List<AddCardsResult>();
            foreach (KeyValuePair<int, int> pair in abilities)
            {
                AddCardsResult result = AddAbilityCard(user, pair.Key, pair.Value, reset);
                if (result.IsValid)
                    results.Add(result);
            }
            return results;
        }
        /// <summary>
        /// Looks up the ability by id; an unknown id is logged as an error and returns a default
        /// result whose IsValid is false, not an exception.
        /// </summary>
        public AddCardsResult AddAbilityCard(User user, int abilityId, int count, bool reset = false)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            Ability ability = _sd.GetAbility(abilityId);
            if (ability != null)
                return ApplyAddCards(user, ability, count, reset);
            _log.Error(string.Format("Cannot find ability ID {0} check DB settings, count {1}, reset {2}", abilityId, count, reset));
            return default(AddCardsResult);
        }
        /// <summary>
        /// Collects ability ids from the card weights of every tier from 1 up to tierId, so higher
        /// tiers include lower ones; rarityId 0 takes every rarity. The whole lookup and build run
        /// under one lock, and callers get copies so they cannot change the cached list.
        /// </summary>
        public List<int> GetAbilitiesInTier(int tierId, int rarityId)
        {
            lock (_syncTierRarityAbilityCountCache)
            {
                // The cache is read only under the lock that guards adding to it.
                if (_tierRarityAbilityCountCache.ContainsKey(tierId) && _tierRarityAbilityCountCache[tierId].ContainsKey(rarityId))
                    return _tierRarityAbilityCountCache[tierId][rarityId].ToList();
                var abilities = new List<int>();
                var universalNames = new List<string>();
                for (int tier = 1; tier <= tierId; tier++)
                {
                    List<int> tierAbilityIds = _sd.ChestTiers[tier].TierRarityCardWeights
                        .Where(w => rarityId == 0 || w.RarityId == rarityId)
                        .Select(w => w.AbilityId.Value)
                        .ToList();
                    foreach (int abilityId in tierAbilityIds)
                    {
                        // Universal abilities are merged by name: if ids 10 and 11 are both
                        // universal and share a name, only the first one reached is listed. Other
                        // ids are added every time they appear.
                        if (_universalAbilities.Contains(abilityId))
                        {
                            string name = _sd.Abilities[abilityId].DbEntity.Name;
                            if (universalNames.Contains(name))
                                continue;
                            universalNames.Add(name);
                        }
                        abilities.Add(abilityId);
                    }
                }
                // A tierId below 1 skips the loop and caches an empty list for that pair.
                if (!_tierRarityAbilityCountCache.ContainsKey(tierId))
                    _tierRarityAbilityCountCache.Add(tierId, new Dictionary<int, List<int>>());
                if (!_tierRarityAbilityCountCache[tierId].ContainsKey(rarityId))
                    _tierRarityAbilityCountCache[tierId].Add(rarityId, abilities);
                return abilities.ToList();
            }
        }
    }
    /// <summary>
    /// Outcome of one card grant; a default instance has no UserAbility, which marks a failed
    /// lookup.
    /// </summary>
    public struct AddCardsResult
    {
        public UserAbility UserAbility { get; set; }
        public bool WasNewAbilityAdded { get; set; }
        public bool IsValid { get { return UserAbility != null; } }
        public AddCardsResult(UserAbility userAbility, bool wasNewAbilityAdded)
            : this()
        {
            UserAbility = userAbility;
            WasNewAbilityAdded = wasNewAbilityAdded;
        }
    }
}
