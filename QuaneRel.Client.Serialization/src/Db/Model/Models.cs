/*
 * Serializable data model for abilities, buffs and challenges, all tagged for AqlaSerializer's
 * WithXmlInfo model. AbilityDescriptionValue keeps an ability text with optional parsed numeric
 * forms. Container<T> wraps one value with implicit conversions both ways.
 * StoreToListEffectTraverseVisitor collects each distinct effect and buff it is given into sets,
 * and expands reusable buff ids through a lookup map passed to its constructor. The challenge and
 * smart challenge settings form two class trees whose game-level bases start their filter lists
 * empty, and the FullSettings classes bundle a DB entity with its settings object.
 */
using AqlaSerializer;
using QuaneRel.Db.Model;
using System;
using System.Xml.Serialization;

namespace QuaneRel.Db.Model
{
    /// <summary>
    /// The parsed fields are nullable, so each stays null until something assigns it; nothing in
    /// this class derives them from Text.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    public class AbilityDescriptionValue
    {
        public AbilityDescriptionValue()
        {
        }

        public AbilityDescriptionValue(int id)
        {
            Id = id;
        }

        public int Id { get; set; }

        public bool IsConvertedPercentToK { get; set; }

        public string Text { get; set; }

        public EffectSettings.EffectFloat? ParsedEffectFloat { get; set; }

        public float? ParsedFloat { get; set; }

        public int? ParsedInt { get; set; }
    }

    /// <summary>
    /// Holds a single Value, and the implicit operators let a Container&lt;T&gt; be used where a T
    /// is expected and the reverse. For example, Container&lt;int&gt; c = 5; int n = c; leaves n at
    /// 5.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class Container<T>
    {
        public T Value { get; set; }

        /// <summary>
        /// c must not be null: the operator reads c.Value directly, so converting a null container
        /// throws NullReferenceException.
        /// </summary>
        public static implicit operator T(Container<T> c)
        {
            return c.Value;
        }

        /// <summary>
        /// Every conversion allocates a new container, so two conversions of the same value give
        /// two distinct objects.
        /// </summary>
        public static implicit operator Container<T>(T v)
        {
            return new Container<T>
            {
                Value = v
            };
        }

        public Container() { }
        
        public Container(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Falls back to object.ToString, which gives the type name, when Value is null or when its
        /// own ToString returns null.
        /// </summary>
        public override string ToString()
        {
            return Value?.ToString() ?? base.ToString();
        }
    }

    /// <summary>
    /// A closed, non-generic subclass for BasicBuffSettings values that adds no members. The
    /// implicit conversion from BasicBuffSettings still yields a plain
    /// Container&lt;BasicBuffSettings&gt;, not this subclass.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class ContainerOfBasicBuffSettings : Container<BuffSettings.BasicBuffSettings>
    {
        
    }
}

namespace QuaneRel.Db.Model
{
    using BuffSettings;
    using EffectSettings;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Shared;

    /// <summary>
    /// Read Effects and Buffs only after the traversal has finished, since they expose the same
    /// sets that the Visit methods keep filling. Both are hash sets, so a node visited twice is
    /// stored once.
    /// </summary>
    public class StoreToListEffectTraverseVisitor : IEffectNodeVisitor
    {
        private readonly HashSet<AttachedEffectSettings> _effects = new HashSet<AttachedEffectSettings>();
        private readonly HashSet<BasicBuffSettings> _buffs = new HashSet<BasicBuffSettings>();
        /// <summary>
        /// Kept by reference, not copied, and the visitor only reads it, so later changes the owner
        /// makes show up in lookups.
        /// </summary>
        private readonly Dictionary<int, BasicBuffSettings[]> _reusableBuffs;

        public StoreToListEffectTraverseVisitor(Dictionary<int, BasicBuffSettings[]> reusableBuffs)
        {
            _reusableBuffs = reusableBuffs;
        }

        /// <summary>
        /// Returns the live set itself, not a snapshot. HashSet enumeration order is unspecified,
        /// so callers must not rely on visit order.
        /// </summary>
        public IEnumerable<AttachedEffectSettings> Effects
        {
            get { return _effects; }
        }

        public IEnumerable<BasicBuffSettings> Buffs
        {
            get { return _buffs; }
        }

        public void Visit(AttachedEffectSettings effect)
        {
            _effects.Add(effect);
        }

        public void Visit(BasicBuffSettings buff)
        {
            _buffs.Add(buff);
        }

        /// <summary>
        /// An id missing from the map adds nothing and raises no error. A found array's buffs join
        /// the same set as buffs visited directly.
        /// </summary>
        public void VisitReusableBuff(int reusableBuff)
        {
            BasicBuffSettings[] reusable;
            if (_reusableBuffs.TryGetValue(reusableBuff, out reusable))
                _buffs.AddRange(reusable);
        }
    }
}

namespace QuaneRel.Db.Model.DAO
{
    internal class Dummies
    {
    }
}

namespace QuaneRel.Db.Model.SmartChallengeSettings
{
    using AqlaSerializer;
    using InGame;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public abstract class GameSmartChallengeSettingsBase : SmartChallengeSettingsBase
    {
        public List<int> CountOnlyForClassesOrAny { get; set; }
        public List<string> CountOnlyOnMapsOrAny { get; set; }
        public List<GameMode> CountOnlyModesOrAny { get; set; }
        public bool CountWhenMatchNotFinished { get; set; }
        public bool ResetOnDie { get; set; }
        public bool ResetOnMatchEndIfNotWin { get; set; }
        public bool ResetOnMatchEnd { get; set; }
        public bool ResetOnLeave { get; set; }

        public bool ResetOnAnotherClassPlay { get; set; }
        public bool ResetOnAnotherModePlay { get; set; }
        public bool ResetOnAnotherMapPlay { get; set; }

        public bool CountOnlyWhenHasAnyBoostedAbilityEquipped { get; set; }

        /// <summary>
        /// Creates the three filter lists so they start empty rather than null, which lets callers
        /// add to or enumerate them without null checks.
        /// </summary>
        public GameSmartChallengeSettingsBase()
        {
            CountOnlyForClassesOrAny = new List<int>();
            CountOnlyOnMapsOrAny = new List<string>();
            CountOnlyModesOrAny = new List<GameMode>();
        }
    }

    /// <summary>
    /// Root of the smart challenge settings tree; each smart challenge settings class in this
    /// namespace inherits ResetOnSessionQuit from it.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public abstract class SmartChallengeSettingsBase
    {
        public bool ResetOnSessionQuit { get; set; }
    }

    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class GetLeaguePromotionSmartChallengeSettings : SmartChallengeSettingsBase
    {
    }

    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class JoinGuildSmartChallengeSettings : SmartChallengeSettingsBase
    {
    }

    
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class KillSmartChallengeSettings : GameSmartChallengeSettingsBase
    {
        /// <summary>
        /// Mininim hit points percent before kill
        /// </summary>
        public float MinVictimHitPointsPercentBeforeKill { get; set; }
        /// <summary>
        /// Serial count without dying
        /// </summary>
        public int SerialCountWithoutDying { get; set; } = 1;
        /// <summary>
        /// Killed a player by One Shot attack
        /// </summary>
        public bool RequiresOneShot { get; set; }
        /// <summary>
        /// Minimal attack charge for kill
        /// </summary>
        public float MinAttackChargeK { get; set; }
        /// <summary>
        /// Target can be only this classes
        /// </summary>
        public List<int> ClassIdsToKillOrAny { get; set; }

        /// <summary>
        /// Property initializers run before this body. A new instance therefore has
        /// SerialCountWithoutDying 1, MinVictimHitPointsPercentBeforeKill and MinAttackChargeK 0,
        /// RequiresOneShot false and an empty ClassIdsToKillOrAny list.
        /// </summary>
        public KillSmartChallengeSettings()
        {
            ClassIdsToKillOrAny = new List<int>();
        }
    }

    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class LootSmartChallengeSettings : GameSmartChallengeSettingsBase
    {
        /// <summary>
        /// Any type is suitable if Empty
        /// </summary>
        public List<InGame.Lootable.LootableObjectType> LootTypesOrAny { get; set; }

        public bool ExplodeCountable { get; set; }

        /// <summary>
        /// The base constructor has already run and created the game-level filter lists; this adds
        /// only the loot type list, also empty.
        /// </summary>
        public LootSmartChallengeSettings()
        {
            LootTypesOrAny = new List<InGame.Lootable.LootableObjectType>();
        }
    }

    /// <summary>
    /// The three bounds are nullable ints, so an unset bound stays null and can be told apart from
    /// an explicit 0.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class PlaySmartChallengeSettings : GameSmartChallengeSettingsBase
    {
        public bool CountOnlyWins { get; set; }
        /// <summary>
        /// Countable places range,
        /// VitalClass: If a team mode, then team place
        /// </summary>
        public int? CountOnlyStatsPlaceMin { get; set; }
        /// <summary>
        /// Countable places range,
        /// VitalClass: If team mode, then ignored and minimal place logic is applied, when first team wins, all second team members goes to second place
        /// </summary>
        public int? CountOnlyStatsPlaceMax { get; set; }
        /// <summary>
        /// Count only matches with less deaths count
        /// </summary>
        public int? DeathsMaxCount { get; set; }
    }

    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class RevengeKillSmartChallengeSettings : GameSmartChallengeSettingsBase
    {
    }

    /// <summary>
    /// Inherits every play filter, including CountOnlyWins and the place and death bounds, and adds
    /// none of its own.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class ReviveSmartChallengeSettings : PlaySmartChallengeSettings
    {
    }

    /// <summary>
    /// Bundles the DB entity, the settings object and the trigger for one smart challenge. The
    /// constructor stores the three references as given.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class SmartChallengeFullSettings
    {
        public SmartChallengeFullSettings(QuaneRel.Db.Model.Entities.Static.SmartChallenge dbEntity,
            SmartChallengeSettingsBase settings,
            QuaneRel.MasterServer.SmartChallenges.Triggers.SmartChallengeTriggerBase trigger)
        {
            DbEntity = dbEntity;
            Settings = settings;
            Trigger = trigger;
        }

        public SmartChallengeFullSettings()
        {
            
        }

        public QuaneRel.Db.Model.Entities.Static.SmartChallenge DbEntity { get; set; }
        public SmartChallengeSettingsBase Settings { get; set; }
        public MasterServer.SmartChallenges.Triggers.SmartChallengeTriggerBase Trigger { get; set; }

        /// <summary>
        /// Needs both DbEntity and Settings, otherwise it falls back to object.ToString; Trigger is
        /// not checked. None of the settings classes here override ToString, so id 7 with kill
        /// settings prints SmartChallengeFullSettings 7
        /// (QuaneRel.Db.Model.SmartChallengeSettings.KillSmartChallengeSettings).
        /// </summary>
        public override string ToString()
        {
            if (DbEntity == null || Settings == null)
                return base.ToString();

            return $"SmartChallengeFullSettings {DbEntity.Id} ({Settings})";
        }
    }

    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class UpgradeItemSmartChallengeSettings : SmartChallengeSettingsBase
    {
    }
}

namespace QuaneRel.Db.Model.ChallengeSettings
{
    using AqlaSerializer;
    using InGame;
    using Entities.Static;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Empty abstract root of the challenge settings tree; it holds no settings of its own.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public abstract class ChallengeSettingsBase
    {
        
    }

    /// <summary>
    /// Carries the same game filters and reset flags as the smart challenge base, minus
    /// CountWhenMatchNotFinished and CountOnlyWhenHasAnyBoostedAbilityEquipped, and has no
    /// ResetOnSessionQuit above it.
    /// </summary>
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public abstract class GameChallengeSettingsBase : ChallengeSettingsBase
    {
        public List<int> CountOnlyForClassesOrAny { get; set; }
        public List<string> CountOnlyOnMapsOrAny { get; set; }
        public List<GameMode> CountOnlyModesOrAny { get; set; }
        public bool ResetOnDie { get; set; }
        public bool ResetOnMatchEndIfNotWin { get; set; }
        public bool ResetOnMatchEnd { get; set; }
        public bool ResetOnLeave { get; set; }

        public bool ResetOnAnotherClassPlay { get; set; }
        public bool ResetOnAnotherModePlay { get; set; }
        public bool ResetOnAnotherMapPlay { get; set; }
        /// <summary>
        /// Creates the filter lists empty so they are never null after construction.
        /// </summary>
        public GameChallengeSettingsBase()
        {
            CountOnlyForClassesOrAny = new List<int>();
            CountOnlyOnMapsOrAny = new List<string>();
            CountOnlyModesOrAny = new List<GameMode>();
        }
    }

    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class ChallengeFullSettings
    {
        public ChallengeFullSettings(QuaneRel.Db.Model.Entities.Static.Challenge dbEntity, ChallengeSettingsBase settings)
        {
            DbEntity = dbEntity;
            Settings = settings;
        }

        public ChallengeFullSettings()
        {
        }

        public Challenge DbEntity { get; set; }
        public ChallengeSettingsBase Settings { get; set; }

        /// <summary>
        /// Uses the same fallback as the smart challenge version: both DbEntity and Settings must
        /// be set, or object.ToString is used.
        /// </summary>
        public override string ToString()
        {
            if (DbEntity == null || Settings == null)
                return base.ToString();

            return $"ChallengeFullSettings {DbEntity.Id} ({Settings})";
        }
    }
}
