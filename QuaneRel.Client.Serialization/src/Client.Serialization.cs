/*
 * Defines a per-player match statistics record and a reflection-based mapper between objects and
 * Photon's byte-keyed parameter dictionaries, along with the request and response types that use
 * that mapper. StatsEntry keeps most counters in a case-insensitive Rewards table: AddReward fills
 * it, and the read-only count properties query it. DataContract turns an object into a
 * Dictionary<byte, object> by reading each member tagged with DataMemberAttribute, and fills an
 * object back from such a dictionary. It gets the member lists from DataContractInfo, which builds
 * them once per type on each thread. Untagged members such as OperationCode or the enum wrappers
 * never travel; only their tagged backing members do.
 */
using System.Linq;

namespace QuaneRel {
    /// <summary>
    /// Counters that have no setter derive from Rewards and change only through AddReward. The
    /// remaining values are plain properties that the caller sets directly.
    /// </summary>
    [System.Serializable]
    [AqlaSerializer.SerializableTypeAttribute(ModelId = (AModelId)3)]
    public class StatsEntry {
        private const int Kill = 0;
        private const int Assist = 0;
        private const int OneShot = 0;
        private const int FlagReturned = 0;
        private const int FlagDelivered = 0;
        private const int FlagDefended = 0;
        private const int FlagAssaulted = 0;
        private const int FlagGrabbed = 0;
        private const int PtkEscaped = 0;
        public byte Team {
            get;
            set;
        }

        public int UserId {
            get;
            set;
        }

        public int ActorNr {
            get;
            set;
        }

        public string Nick {
            get;
            set;
        }

        public int Kills {
            get {
                // Looks up the "Kill" entry, matched case-insensitively because of the comparer on
                // Rewards, and returns 0 when the lookup yields null. For example, three AddReward
                // calls with a reward named "kill" make this 3.
                return QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Kill", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Kill", null).Count;
            }

        }

        public int KillsXP {
            get {
                // Sum of the xp arguments that AddReward received for "Kill". Calls with xp 10 and
                // 15 give 25 even if addToTotalXp was false, because the entry's XP is updated
                // unconditionally.
                return QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Kill", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Kill", null).XP;
            }

        }

        public int Assists {
            get {
                return QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Assist", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Assist", null).Count;
            }

        }

        public int AssistsXP {
            get {
                return QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Assist", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Assist", null).XP;
            }

        }

        public int OneShotKills {
            get {
                return QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "OneShot", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "OneShot", null).Count;
            }

        }

        public int OneShotKillsXP {
            get {
                return QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "OneShot", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "OneShot", null).XP;
            }

        }

        /// <summary>
        /// The timed multi-kill, Revenge, Domination, Nemesis and HighestKillStreak properties
        /// report only the entry's Count. Their XP can be read only through Rewards.
        /// </summary>
        public int DoubleKillTimed {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "DoubleKillTimed", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "DoubleKillTimed", null).Count);
            }

        }

        public int TripleKillTimed {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "TripleKillTimed", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "TripleKillTimed", null).Count);
            }

        }

        public int Revenge {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Revenge", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Revenge", null).Count);
            }

        }

        public int Domination {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Domination", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Domination", null).Count);
            }

        }

        public int Nemesis {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Nemesis", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "Nemesis", null).Count);
            }

        }

        /// <summary>
        /// The value is the Count of its entry, so it equals the number of AddReward calls under
        /// that name; no maximum is computed here.
        /// </summary>
        public int HighestKillStreak {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "HighestKillStreak", null) == null ? 0 : QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "HighestKillStreak", null).Count);
            }

        }

        public bool FirstBloods {
            get;
            set;
        }

        public int ItemsCollected {
            get;
            set;
        }

        public int QuestsCompleted {
            get;
            set;
        }

        public int Deaths {
            get;
            set;
        }

        public int UserXP {
            get;
            set;
        }

        public int UserXPOnlyLoot {
            get;
            set;
        }

        public int CharacterXP {
            get;
            set;
        }

        public int Shots {
            get;
            set;
        }

        public int SuccessShots {
            get;
            set;
        }

        public int LastDestroyedByActorNr {
            get;
            set;
        }

        public float RunDistance {
            get;
            set;
        }

        public int InactivityPenalties {
            get;
            set;
        }

        public int Power {
            get;
            set;
        }

        public string Country {
            get;
            set;
        }

        public int ClassId {
            get;
            set;
        }

        public int ClassTier {
            get;
            set;
        }

        public int RatingDelta {
            get;
            set;
        }

        public float PlaceRating {
            get;
            set;
        }

        public int Place {
            get;
            set;
        }

        public int HighestDamageDealt {
            get;
            set;
        }

        public int DamageTotal {
            get;
            set;
        }

        public int HealTotal {
            get;
            set;
        }

        public bool IsDeadNow {
            get;
            set;
        }

        public bool WasTillMatchEnd {
            get;
            set;
        }

        public int Respawns {
            get;
            set;
        }

        public int InstantRevives {
            get;
            set;
        }

        public int TotalLifeTimeS {
            get;
            set;
        }

        public QuaneRel.Db.Model.Entities.Static.PlayStyleEntityComponent PlayStyle {
            get;
            set;
        } = new QuaneRel.Db.Model.Entities.Static.PlayStyleEntityComponent();
        /// <summary>
        /// Initialized inline so that every constructor, including the serializer's, starts with an
        /// empty table instead of null.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, int> ClassIdToKillsCount {
            get;
            set;
        } = new System.Collections.Generic.Dictionary<int, int>();
        public System.Collections.Generic.Dictionary<QuaneRel.InGame.Lootable.LootableObjectType, int> LootCount {
            get;
            set;
        } = new System.Collections.Generic.Dictionary<QuaneRel.InGame.Lootable.LootableObjectType, int>();
        /// <summary>
        /// Keyed by reward name with OrdinalIgnoreCase, so "FlagGrabbed" and "flaggrabbed" share
        /// one entry. Assigning a different dictionary through the setter replaces this comparer
        /// with whatever comparer the new dictionary uses.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, QuaneRel.StatsEntry.RewardEntry> Rewards {
            get;
            set;
        } = new System.Collections.Generic.Dictionary<string, QuaneRel.StatsEntry.RewardEntry>(System.StringComparer.OrdinalIgnoreCase);
        public int ChatMessages {
            get;
            set;
        }

        public bool IsKing {
            get;
            set;
        }

        public int KingsKilled {
            get;
            set;
        }

        public int BattlesAsKing {
            get;
            set;
        }

        public int SecludedPoints {
            get;
            set;
        }

        public int BodyguardPlaytime {
            get;
            set;
        }

        public int Revolutionary {
            get;
            set;
        }

        public int EscapedPoints {
            get {
                // Same lookup as the counters above, written with ?. and ??. A missing
                // "PtkEscaped" entry gives 0.
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "PtkEscaped", null)?.Count ?? 0);
            }

        }

        public int FlagsPicked {
            get;
            set;
        }

        public int FlagsGrabbed {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "FlagGrabbed", null)?.Count ?? 0);
            }

        }

        public int FlagsDefended {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "FlagDefended", null)?.Count ?? 0);
            }

        }

        public int FlagsAssaulted {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "FlagAssaulted", null)?.Count ?? 0);
            }

        }

        public int FlagsDelivered {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "FlagDelivered", null)?.Count ?? 0);
            }

        }

        public int FlagsReturned {
            get {
                return (QuaneRel.Shared.EnumerableExtensions.GetValueOrDefault<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, "FlagReturned", null)?.Count ?? 0);
            }

        }

        public float FlagCarriedDistance {
            get;
            set;
        }

        /// <summary>
        /// Creates the entry named by reward.Name on first use, then adds one to Count and adds xp
        /// to XP. A non-null reward.PlayStyle is added both to the entry and to the running
        /// PlayStyle total. Example: two calls for a reward named "Kill" with xp 20 leave that
        /// entry at Count 2 and XP 40, and raise CharacterXP and UserXP by 40 each. With
        /// addToTotalXp false, those two totals stay unchanged.
        /// </summary>
        public void AddReward(QuaneRel.Db.Model.Entities.Static.BattleReward reward, int xp, bool addToTotalXp = true) {
            var rewardEntry = QuaneRel.Shared.EnumerableExtensions.GetOrAddThreadUnsafe<string, QuaneRel.StatsEntry.RewardEntry>(Rewards, reward.Name, () => new QuaneRel.StatsEntry.RewardEntry());
            rewardEntry.Count++;
            rewardEntry.XP += xp;
            var pse = reward.PlayStyle;
            if (pse != null) {
                rewardEntry.PlayStyle += pse;
                PlayStyle += pse;
            }

            if (addToTotalXp) {
                CharacterXP += xp;
                UserXP += xp;
            }
        }

        /// <summary>
        /// Reads or writes a public property by its exact name through reflection, and an unknown
        /// name reads as null. On write, the name must match an existing property that has a
        /// setter. An unknown name makes GetProperty return null and the call throws, and computed
        /// counters such as Kills cannot be written.
        /// </summary>
        public object this[string propertyName] {
            get {
                return GetType().GetProperty(propertyName)?.GetValue(this, null);
            }

            set {
                GetType().GetProperty(propertyName).SetValue(this, value, null);
            }
        }

        public int AbilityUses {
            get;
            set;
        }

        public int MatchingDescriminator {
            get;
            set;
        }

        /// <summary>
        /// Fills the identity values only. Counters start at their defaults and the tables at their
        /// empty initial values.
        /// </summary>
        public StatsEntry(string nick, int userId, int classId, int classTier, string country, int actorNr, int matchingDescriminator) {
            UserId = userId;
            ClassTier = classTier;
            ClassId = classId;
            Country = country;
            ActorNr = actorNr;
            MatchingDescriminator = matchingDescriminator;
            Nick = nick;
        }

        /// <summary>
        /// Nick, UserId, ClassId and the other identity values stay at their defaults until set.
        /// </summary>
        public StatsEntry(int matchingDescriminator) {
            MatchingDescriminator = matchingDescriminator;
        }

        // for the serializer: an entry read back keeps its (empty) reward and loot tables
        private StatsEntry() {
        }

        /// <summary>
        /// Accumulates one reward name: the number of grants, the summed XP and the summed
        /// PlayStyle, all updated by AddReward.
        /// </summary>
        [AqlaSerializer.SerializableTypeAttribute(ModelId = (AModelId)3)]
        public class RewardEntry {
            public int XP {
                get;
                set;
            }

            public int Count {
                get;
                set;
            }

            public QuaneRel.Db.Model.Entities.Static.PlayStyleEntityComponent PlayStyle {
                get;
                set;
            } = new QuaneRel.Db.Model.Entities.Static.PlayStyleEntityComponent();
            public RewardEntry() {
            }
        }
    }
}

namespace QuaneRel.Client.Serialization {
    /// <summary>
    /// The static helpers also work on objects that do not derive from this class, because they
    /// rely only on reflection over tagged members.
    /// </summary>
    public abstract class DataContract {
        /// <summary>
        /// Uses the contract's runtime type rather than the static type at the call site, so
        /// members declared on the subclass are read.
        /// </summary>
        public static implicit operator System.Collections.Generic.Dictionary<byte, object>(DataContract contract) {
            return Request(contract, contract.GetType());
        }

        /// <summary>
        /// Builds a fresh T and copies in each mapped member whose code appears in parameters. A
        /// required code that is missing or null throws InvalidOperationException. An optional one
        /// keeps whatever value T's constructor or initializer set.
        /// </summary>
        public static T Response<T>(System.Collections.Generic.Dictionary<byte, object> parameters) where T : new() {
            T obj = new T();
            Response(parameters, typeof(T), obj);
            return obj;
        }

        /// <summary>
        /// Copies the envelope fields into a new TContract, then maps Parameters onto TContract's
        /// tagged members, so the result is both the raw response and its typed view.
        /// </summary>
        public static TContract Response<TContract>(ExitGames.Client.Photon.OperationResponse response) where TContract : ExitGames.Client.Photon.OperationResponse, new() {
            var result = new TContract() { DebugMessage = response.DebugMessage, OperationCode = response.OperationCode, Parameters = response.Parameters, ReturnCode = response.ReturnCode };
            Response(response.Parameters, typeof(TContract), result);
            return result;
        }

        public static TContract Event<TContract>(ExitGames.Client.Photon.EventData data) where TContract : new() {
            return Event<TContract>(data, new TContract());
        }

        /// <summary>
        /// When obj is itself an EventData, Code and Parameters are copied first so it also carries
        /// the raw event. In either case, tagged members are then filled from data.Parameters and
        /// the same obj is returned.
        /// </summary>
        public static TContract Event<TContract>(ExitGames.Client.Photon.EventData data, TContract obj) {
            var eventData = obj as ExitGames.Client.Photon.EventData;
            if (eventData != null) {
                eventData.Code = data.Code;
                eventData.Parameters = data.Parameters;
            }

            Response(data.Parameters, typeof(TContract), obj);
            return obj;
        }

        /// <summary>
        /// Reads the members of obj's runtime type and throws if a required member is null.
        /// </summary>
        public static ExitGames.Client.Photon.OperationRequest Request(byte operationCode, object obj) {
            return new ExitGames.Client.Photon.OperationRequest { OperationCode = operationCode, Parameters = Request(obj, obj.GetType()) };
        }

        /// <summary>
        /// For operations without a payload; Parameters is left unset.
        /// </summary>
        public static ExitGames.Client.Photon.OperationRequest Request(byte operationCode) {
            return new ExitGames.Client.Photon.OperationRequest { OperationCode = operationCode };
        }

        /// <summary>
        /// Handles mapped properties first, then mapped fields, reading each value through the
        /// current Reflector. Entries are stored through the indexer, so a later member with the
        /// same Code overwrites an earlier one. A field therefore wins over a property that shares
        /// its code.
        /// </summary>
        public static System.Collections.Generic.Dictionary<byte, object> Request(object obj, System.Type type) {
            var result = new System.Collections.Generic.Dictionary<byte, object>();
            var info = DataContractInfo.Get(type);
            foreach (var p in info.MappedProperties.Select(m => new System.Collections.Generic.KeyValuePair<object, DataMemberAttribute>(_reflector.GetValue(obj, m.Key), m.Value)))
                Request_ProcessElement(p, result);
            foreach (var f in info.MappedFields.Select(m => new System.Collections.Generic.KeyValuePair<object, DataMemberAttribute>(_reflector.GetValue(obj, m.Key), m.Value)))
                Request_ProcessElement(f, result);
            return result;
        }

        static void Request_ProcessElement(System.Collections.Generic.KeyValuePair<object, DataMemberAttribute> kv, System.Collections.Generic.Dictionary<byte, object> dict) {
            var val = kv.Key;
            // Only a null value counts as absent. A boxed int or bool is never null, so such
            // members are always sent; IsOptional matters only for nullable and reference members.
            if (val == null) {
                if (!kv.Value.IsOptional) throw new System.InvalidOperationException("Key is not optional! Code=" + kv.Value.Code);
                return;
            }

            dict[kv.Value.Code] = val;
        }

        /// <summary>
        /// Members found in dict are assigned through the Reflector with no conversion here.
        /// Optional members that are absent are left untouched, so values set before the call
        /// survive.
        /// </summary>
        static object Response(System.Collections.Generic.Dictionary<byte, object> dict, System.Type type, object obj) {
            var info = DataContractInfo.Get(type);
            foreach (var p in info.MappedProperties) {
                object v;
                if (GetMemberValueFromDictionary(dict, p.Value, out v)) _reflector.SetValue(obj, p.Key, v);
            }

            foreach (var f in info.MappedFields) {
                object v;
                if (GetMemberValueFromDictionary(dict, f.Value, out v)) _reflector.SetValue(obj, f.Key, v);
            }

            return obj;
        }

        static bool GetMemberValueFromDictionary(System.Collections.Generic.Dictionary<byte, object> dict, DataMemberAttribute attribute, out object v) {
            // TryGetValue leaves v null when the code is absent, so a missing key and a key stored
            // with a null value are treated the same way.
            dict.TryGetValue(attribute.Code, out v);
            if (v == null) {
                if (!attribute.IsOptional) throw new System.InvalidOperationException("Key is not optional! Code=" + attribute.Code);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A single reflector shared by all threads, unlike the per-thread DataContractInfo cache.
        /// It starts non-null and the setter keeps it that way.
        /// </summary>
        static IReflector _reflector = new Reflector();
        public static IReflector Reflector {
            get {
                return _reflector;
            }

            set {
                // Rejecting null keeps _reflector non-null, so Request and Response call it
                // without checks.
                if (value == null) throw new System.ArgumentNullException("value");
                _reflector = value;
            }
        }
    }

    internal struct DataContractInfo {
        /// <summary>
        /// Because the field is ThreadStatic, each thread sees its own copy, starting as null. Get
        /// therefore creates the cache lazily, since an inline initializer would run on only one
        /// thread.
        /// </summary>
        [System.ThreadStatic]
        static QuaneRel.Shared.Cache<System.Type, QuaneRel.Client.Serialization.DataContractInfo> _cache;
        public System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, DataMemberAttribute>[] MappedProperties {
            get;
        }

        public System.Collections.Generic.KeyValuePair<System.Reflection.FieldInfo, DataMemberAttribute>[] MappedFields {
            get;
        }

        public DataContractInfo(System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, DataMemberAttribute>[] mappedProperties, System.Collections.Generic.KeyValuePair<System.Reflection.FieldInfo, DataMemberAttribute>[] mappedFields) : this() {
            MappedProperties = mappedProperties;
            MappedFields = mappedFields;
        }

        /// <summary>
        /// Creates this thread's cache on first use, passing InternalGet as its factory, then
        /// indexes the cache by type.
        /// </summary>
        public static DataContractInfo Get(System.Type type) {
            if (_cache == null)
                _cache = new QuaneRel.Shared.Cache<System.Type, QuaneRel.Client.Serialization.DataContractInfo>(InternalGet);
            return _cache[type];
        }

        /// <summary>
        /// Members without DataMemberAttribute are filtered out here, so they never take part in
        /// Request or Response. A subclass of DataMemberAttribute, such as the one in
        /// QuaneRel.Operations, is still found by GetCustomAttribute.
        /// </summary>
        static DataContractInfo InternalGet(System.Type t) {
            var typeInfo = QuaneRel.Shared.TypeMembersCache.GetInfo(t);
            // Pairs each property with its DataMemberAttribute and keeps only the tagged ones.
            // ToArray materializes the result once, so later lookups do not repeat the reflection
            // query.
            var mappedProperties = typeInfo.Properties.Select(p => new System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, DataMemberAttribute>(p, (DataMemberAttribute)System.Attribute.GetCustomAttribute(p, typeof(DataMemberAttribute)))).Where(pair => pair.Value != null).ToArray();
            var mappedFields = typeInfo.Fields.Select(p => new System.Collections.Generic.KeyValuePair<System.Reflection.FieldInfo, DataMemberAttribute>(p, (DataMemberAttribute)System.Attribute.GetCustomAttribute(p, typeof(DataMemberAttribute)))).Where(pair => pair.Value != null).ToArray();
            return new DataContractInfo(mappedProperties, mappedFields);
        }
    }

    /// <summary>
    /// Code is the dictionary key a member travels under. IsOptional decides whether a null or
    /// absent value is skipped or throws InvalidOperationException, both when building a dictionary
    /// and when reading one.
    /// </summary>
    public class DataMemberAttribute : System.Attribute {
        public byte Code {
            get;
            set;
        }

        public bool IsOptional {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }
    }
}

namespace QuaneRel.Operations {
    public abstract class Operation : QuaneRel.Client.Serialization.DataContract {
    }

    /// <summary>
    /// Inside the QuaneRel.Operations namespaces, [DataMemberAttribute] resolves to this subclass
    /// through namespace lookup. InternalGet still finds it because GetCustomAttribute also matches
    /// derived attribute types.
    /// </summary>
    public class DataMemberAttribute : QuaneRel.Client.Serialization.DataMemberAttribute {
    }
}

namespace QuaneRel.Operations.Shared {
    /// <summary>
    /// OperationCode is untagged, so it is not part of the parameters. It has to be supplied
    /// separately to Request(byte, object).
    /// </summary>
    public class BuyAbilityUpgradeRequest : Operation, ITransactionInfo {
        [DataMemberAttribute(Code = 0)]
        public int AbilityInfoId {
            get;
            set;
        }

        public BuyAbilityUpgradeRequest() {
        }

        public BuyAbilityUpgradeRequest(int abilityInfoId) {
            AbilityInfoId = abilityInfoId;
        }

        public SharedOperationCodes OperationCode {
            get {
                return SharedOperationCodes.BuyAbilityUpgrade;
            }

        }
    }

    /// <summary>
    /// Sends ColorPresetId under code 0 and CharacterId under code 1. Both are ints, so they are
    /// never null and are always sent.
    /// </summary>
    public class BuyCharacterColorRequest : Operation, ITransactionInfo {
        [DataMemberAttribute(Code = 0)]
        public int ColorPresetId {
            get;
            set;
        }

        [DataMemberAttribute(Code = 1)]
        public int CharacterId {
            get;
            set;
        }

        public SharedOperationCodes OperationCode {
            get {
                return SharedOperationCodes.BuyCharacterColor;
            }

        }
    }

    /// <summary>
    /// Only the byte TypeCode is mapped, so the enum travels as its byte cast while Type is just a
    /// view over it.
    /// </summary>
    public class ChatMessageRequest : Operation {
        [DataMemberAttribute(Code = 0)]
        public string Message {
            get;
            set;
        }

        [DataMemberAttribute(Code = 1)]
        public byte TypeCode {
            get;
            set;
        }

        /// <summary>
        /// A null ReceiverId is left out of the built dictionary. When reading, an absent code 2
        /// keeps it null.
        /// </summary>
        [DataMemberAttribute(Code = 2, IsOptional = true)]
        public int? ReceiverId {
            get;
            set;
        }

        public ChatMessageRequest() {
        }

        /// <summary>
        /// Setting Type stores its byte value in TypeCode. ReceiverId stays null and is therefore
        /// omitted.
        /// </summary>
        public ChatMessageRequest(string message, ChatMessageType type) {
            Message = message;
            Type = type;
        }

        public ChatMessageType Type {
            get {
                // Casting any byte to ChatMessageType succeeds, even a byte that matches no named
                // member.
                return (ChatMessageType)TypeCode;
            }

            set {
                TypeCode = (byte)value;
            }
        }
    }

    /// <summary>
    /// Uses codes 1 and 2 only. A null Cheat throws when the dictionary is built, while a null Code
    /// is simply dropped.
    /// </summary>
    public class CheatRequest : Operation {
        [DataMemberAttribute(Code = 1)]
        public QuaneRel.Db.Model.Container<QuaneRel.Common.Cheats.CheatBase> Cheat {
            get;
            set;
        }

        [DataMemberAttribute(Code = 2, IsOptional = true)]
        public string Code {
            get;
            set;
        }

        public CheatRequest() {
        }

        public CheatRequest(QuaneRel.Db.Model.Container<QuaneRel.Common.Cheats.CheatBase> cheat, string code) {
            Cheat = cheat;
            Code = code;
        }

        public SharedOperationCodes OperationCode {
            get {
                return SharedOperationCodes.Cheat;
            }

        }
    }

    /// <summary>
    /// A non-generic subclass of the cheat container, marked for the same AqlaSerializer model as
    /// StatsEntry.
    /// </summary>
    [System.Serializable]
    [AqlaSerializer.SerializableTypeAttribute(ModelId = (AModelId)3)]
    public class ContainerOfCheat : QuaneRel.Db.Model.Container<QuaneRel.Common.Cheats.CheatBase> {
    }

    /// <summary>
    /// Only PackId is sent, under code 0; OperationCode is untagged.
    /// </summary>
    public class ConvertCurrencyRequest : Operation, ITransactionInfo {
        [DataMemberAttribute(Code = 0)]
        public int PackId {
            get;
            set;
        }

        public SharedOperationCodes OperationCode {
            get {
                return SharedOperationCodes.ConvertCurrency;
            }

        }
    }

    /// <summary>
    /// Although this is not an Operation, DataContract.Response&lt;T&gt; can fill it, because
    /// mapping needs only tagged members and a public parameterless constructor. Codes 1 to 3 are
    /// required, while 4 to 6 may be absent.
    /// </summary>
    public class TransactionResponse {
        [DataMemberAttribute(Code = 1)]
        public int GoldDifference {
            get;
            set;
        }

        [DataMemberAttribute(Code = 2)]
        public int CoinsDifference {
            get;
            set;
        }

        [DataMemberAttribute(Code = 3)]
        public bool UserDataSent {
            get;
            set;
        }

        [DataMemberAttribute(Code = 4, IsOptional = true)]
        public QuaneRel.Db.Model.Entities.UserChest UserChest {
            get;
            set;
        }

        [DataMemberAttribute(Code = 5, IsOptional = true)]
        public string TransactionId {
            get;
            set;
        }

        /// <summary>
        /// IapCheckedCode is a short, so it is always present when a dictionary is built, despite
        /// IsOptional. When reading, a missing code 6 leaves it at 0.
        /// </summary>
        [DataMemberAttribute(Code = 6, IsOptional = true)]
        public short IapCheckedCode {
            get;
            set;
        }

        /// <summary>
        /// Untagged wrapper, so only the short IapCheckedCode goes through DataContract.
        /// </summary>
        public QuaneRel.Common.IapCheckResult IapCheck {
            get {
                return (QuaneRel.Common.IapCheckResult)IapCheckedCode;
            }

            set {
                IapCheckedCode = (short)value;
            }
        }

        /// <summary>
        /// UserChest is left null, so it is dropped from a built dictionary. IapCheck defaults to
        /// IapCheckResult.Ok and is stored through the wrapper as a short.
        /// </summary>
        public TransactionResponse(int coinsDifference, int goldDifference, bool userDataSent, string transactionId = "", QuaneRel.Common.IapCheckResult checkCode = QuaneRel.Common.IapCheckResult.Ok) {
            CoinsDifference = coinsDifference;
            GoldDifference = goldDifference;
            UserDataSent = userDataSent;
            TransactionId = transactionId;
            IapCheck = checkCode;
        }

        public TransactionResponse() {
        }

        public override string ToString() {
            // With no chest, UserChest?.ChestTypeId is null, which string.Format prints as empty.
            return string.Format("{0}: uds:{1}, cd:{2}, gd:{3}, uc:{4}, IapCheck:{5}, tid:{6}", "TransactionResponse", UserDataSent, CoinsDifference, GoldDifference, UserChest?.ChestTypeId, IapCheck, TransactionId);
        }
    }
}

namespace QuaneRel.Operations.Master {
    /// <summary>
    /// Timer and Restart are both required value types, so they are always sent.
    /// </summary>
    public class AdminSetShutdownTimerRequest : Operation {
        [DataMemberAttribute(Code = 0)]
        public int Timer {
            get;
            set;
        }

        [DataMemberAttribute(Code = 1)]
        public bool Restart {
            get;
            set;
        }
    }

    /// <summary>
    /// A null ExpirationAt is omitted on send, and it stays null on receipt when code 0 is missing.
    /// </summary>
    public class AuthenticateBanResponse {
        [DataMemberAttribute(Code = 0, IsOptional = true)]
        public System.DateTime? ExpirationAt {
            get;
            set;
        }

        public AuthenticateBanResponse(System.DateTime? expirationAt) {
            ExpirationAt = expirationAt;
        }

        public AuthenticateBanResponse() {
        }
    }

    /// <summary>
    /// Each authentication variant carries its own fixed __mode text under code 3. Code 1 is a
    /// string here but a byte[] in AuthenticateRequest, so the same code holds different types
    /// depending on the variant.
    /// </summary>
    public class AuthenticateLegacyRequest : AuthenticateRequestBase {
        [DataMemberAttribute(Code = 3)]
        public string __mode {
            get;
            set;
        } = "AuthenticateLegacyRequest";

        [DataMemberAttribute(Code = 1)]
        public string DeviceAuthKey {
            get;
            set;
        }
    }

    /// <summary>
    /// Adds AuthToken (code 1, required), an optional CachedStaticDataFrom (code 2) and
    /// IsClientFirstConnection (code 4, a bool and so always sent) to the base codes 196 to 199.
    /// </summary>
    public class AuthenticateRequest : AuthenticateRequestBase {
        [DataMemberAttribute(Code = 3)]
        public string __mode {
            get;
            set;
        } = "AuthenticateRequest";

        [DataMemberAttribute(Code = 1)]
        public byte[] AuthToken {
            get;
            set;
        }

        [DataMemberAttribute(Code = 2, IsOptional = true)]
        public System.DateTime? CachedStaticDataFrom {
            get;
            set;
        }

        [DataMemberAttribute(Code = 4)]
        public bool IsClientFirstConnection {
            get;
            set;
        }
    }

    /// <summary>
    /// The shared members use codes 196 to 199, apart from the low codes the variants use.
    /// DevicePushToken and ConfigurationPairs are required, so building a request while either is
    /// null throws InvalidOperationException.
    /// </summary>
    public abstract class AuthenticateRequestBase : Operation {
        [DataMemberAttribute(Code = 199)]
        public string DevicePushToken {
            get;
            set;
        }

        [DataMemberAttribute(Code = 198)]
        public QuaneRel.Configuration.ConfigurationPair[] ConfigurationPairs {
            get;
            set;
        }

        [DataMemberAttribute(Code = 196)]
        public bool AutoLeaveLobby {
            get;
            set;
        }

        [DataMemberAttribute(Code = 197)]
        public byte ClientTypeCode {
            get;
            set;
        }

        /// <summary>
        /// Untagged view over ClientTypeCode; only the byte is mapped.
        /// </summary>
        public ClientType ClientType {
            get {
                return (ClientType)ClientTypeCode;
            }

            set {
                ClientTypeCode = (byte)value;
            }
        }

        protected AuthenticateRequestBase() {
        }

        /// <summary>
        /// Sets only the pairs and the push token. AutoLeaveLobby and ClientTypeCode keep their
        /// defaults of false and 0.
        /// </summary>
        protected AuthenticateRequestBase(QuaneRel.Configuration.ConfigurationPair[] configurationPairs, string devicePushToken) {
            ConfigurationPairs = configurationPairs;
            DevicePushToken = devicePushToken;
        }
    }
}
