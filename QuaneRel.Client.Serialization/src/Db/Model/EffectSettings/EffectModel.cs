/*
 * Declares serializable balance data for game effects, all registered under the BalanceMetadata
 * model id, with nearly every class deriving from AttachedEffectSettings. The settings form a
 * tree: many classes hold child AttachedEffectSettings, either singly or in lists. Their
 * TraverseRecursively overrides run the base call first and then pass the visitor to each non-null
 * child in declared order, so a visitor walks the tree depth-first. Output is trimmed by
 * DefaultValue attributes and ShouldSerialize methods that report false while a member still holds
 * its default. Constructors and initializers set starting values. The Make factories prefill
 * attack-type lists that a plain new() leaves empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AqlaSerializer;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings.CustomEvents;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using QuaneRel.InGame.Lootable;
using static QuaneRel.Db.Model.EffectSettings.TargetSearchingSettings;

namespace QuaneRel.Db.Model.EffectSettings
{
    /// <summary>
    /// Holds either an exact value, marked by HasExactValue, or only StorageKey and
    /// StorageValueAddK. In default(EffectVariableV&lt;T&gt;) the flag is false and the key is
    /// null.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public struct EffectVariableV<T>
    {
        [DefaultValue(null)]
        public string? StorageKey { get; set; }

        [DefaultValue(default(float))]
        public float StorageValueAddK { get; set; }

        [DefaultValue(default(bool))]
        public bool HasExactValue { get; set; }

        public T? ExactValue { get; set; }

        /// <summary>
        /// Follows the ShouldSerialize naming convention: ExactValue is written only while
        /// HasExactValue is true, so a variable without an exact value carries none in the output.
        /// </summary>
        public bool ShouldSerializeExactValue()
        {
            return HasExactValue;
        }

        /// <summary>
        /// The : this() call zero-initializes every member first, leaving StorageKey null and
        /// StorageValueAddK at 0. Setting the flag makes even default(T) count as exact; for
        /// example, new EffectVariableV&lt;EffectFloat&gt;(default) has HasExactValue true.
        /// </summary>
        public EffectVariableV(T exactValue)
            : this()
        {
            ExactValue = exactValue;
            HasExactValue = true;
        }

        /// <summary>
        /// Lets a bare T be assigned wherever the variable type is expected. The result always has
        /// HasExactValue true and no storage key.
        /// </summary>
        public static implicit operator EffectVariableV<T>(T v)
        {
            return new EffectVariableV<T>(v);
        }

        /// <summary>
        /// Its only member uses the closed type EffectVariableV&lt;EffectFloat&gt;, the same closed
        /// type that HitPointsChangeEffectSettings.ChangeK uses.
        /// </summary>
        [Serializable]
        [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
        public class DummyForSerialization
        {
            public EffectVariableV<EffectFloat> A { get; set; }
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class GradualHPEffectSettings : AttachedEffectSettings
    {
        public ChoiceOption Choice { get; set; }

        public List<Element>? Elements { get; set; }

        /// <summary>
        /// A new instance starts with an empty list. The setter can still store null, which is why
        /// TraverseRecursively checks for it.
        /// </summary>
        public GradualHPEffectSettings()
        {
            Elements = new List<Element>();
        }

        /// <summary>
        /// After the base call, each element's Effect is visited in list order. Elements whose
        /// Effect is null are skipped.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            if (Elements != null)
                foreach (var child in Elements)
                    child.Effect?.TraverseRecursively(visitor);
        }

        [Serializable]
        [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
        public class Element
        {
            public float HP { get; set; }

            public AttachedEffectSettings? Effect { get; set; }
        }

        /// <summary>
        /// LowerToGreater is member 0, so a new instance's Choice holds it; Choice has no
        /// DefaultValue attribute.
        /// </summary>
        public enum ChoiceOption
        {
            LowerToGreater,
            GreaterToLower
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class HitPointsChangeByAttackingEffectSettings : AttachedEffectSettings
    {
        public AttackSettingsV AttackSettings { get; set; }

        public float ConversationModifier { get; set; }
        
        /// <summary>
        /// AttackSettings is written only when it differs from default(AttackSettingsV).
        /// HitPointsChangeEffectSettings and RerouteDamageFromSelfToTargetEffectSettings use the
        /// same check.
        /// </summary>
        public bool ShouldSerializeAttackSettings()
        {
            return AttackSettings != default;
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class HitPointsChangeEffectSettings : AttachedEffectSettings
    {
        /// <summary>
        /// Can be assigned a bare EffectFloat through the implicit conversion, which marks it as an
        /// exact value.
        /// </summary>
        public EffectVariableV<EffectFloat> ChangeK { get; set; }

        public AttackSettingsV AttackSettings { get; set; }

        [DefaultValue(default(float))]
        public float HealReturnK { get; set; }

        [DefaultValue(default(float))]
        public float SourceInvisibleAddK { get; set; }

        [DefaultValue(HitPointsChangeEffectMode.Normal)]
        public HitPointsChangeEffectMode Mode { get; set; }

        public bool ShouldSerializeAttackSettings()
        {
            return AttackSettings != default;
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class IncomingDamageModifierEffectSettings : AttachedEffectSettings
    {
        /// <summary>
        /// The constructor leaves this list empty; only Make fills it.
        /// </summary>
        public List<AttackType> AttackTypes { get; set; } = new List<AttackType>();

        public EffectFloat Modifier { get; set; }

        public EffectFloat Add { get; set; }

        [DefaultValue(true)]
        public bool ApplyToAbilities { get; set; }

        [DefaultValue(true)]
        public bool ApplyToAttack { get; set; }

        [DefaultValue(1f)]
        public float Chance { get; set; }

        [DefaultValue(null)]
        public AttachedEffectSettings? OnApplied { get; set; }

        /// <summary>
        /// Make() returns Melee, Range and Ability in that order and keeps the other constructor
        /// values, Modifier 2 and Chance 1. new() gives the same instance with an empty
        /// AttackTypes.
        /// </summary>
        public static IncomingDamageModifierEffectSettings Make()
        {
            return new IncomingDamageModifierEffectSettings
            {
                AttackTypes = new List<AttackType>
                {
                    AttackType.Melee,
                    AttackType.Range,
                    AttackType.Ability,
                }
            };
        }

        /// <summary>
        /// ApplyToAbilities, ApplyToAttack and Chance get the same values their DefaultValue
        /// attributes declare. Changing one without the other makes a new instance disagree with
        /// its declared default. Modifier = 2f compiles only through a conversion from float to
        /// EffectFloat; Modifier has no DefaultValue attribute, and Add stays at its default.
        /// </summary>
        public IncomingDamageModifierEffectSettings()
        {
            Modifier = 2f;
            ApplyToAbilities = true;
            ApplyToAttack = true;
            Chance = 1f;
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class IncomingHealingModifierEffectSettings : AttachedEffectSettings
    {
        public BuffAddEffectV Value { get; set; }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class InvisibilityDetectorEffectSettings : AttachedEffectSettings
    {
        public EffectFloat Range { get; set; }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class InvisibilityEffectSettings : AttachedEffectSettings
    {
        public bool AutoDeactivateBuffOnMove { get; set; }

        public bool AutoDeactivateBuffOnDamage { get; set; }

        public bool AutoDeactivateBuffOnAttack { get; set; }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class InvisibilityPreventerEffectSettings : AttachedEffectSettings { }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class KillEventEffectSettings : AttachedEffectSettings
    {
        /// <summary>
        /// Victim only
        /// </summary>
        [DefaultValue(default(AttachedEffectSettings))]
        public AttachedEffectSettings? InstantSelfEffect { get; set; }

        [DefaultValue(default(AttachedEffectSettings))]
        public AttachedEffectSettings? InstantEffectOnKiller { get; set; }

        /// <summary>
        /// The initializer and the attribute both say true and must change together.
        /// </summary>
        [DefaultValue(true)]
        public bool Incoming { get; set; } = true;

        public List<AttackType> AttackTypesOrAny { get; set; } = new List<AttackType>();

        /// <summary>
        /// Visits InstantSelfEffect before InstantEffectOnKiller, each only when it is non-null.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            InstantSelfEffect?.TraverseRecursively(visitor);
            InstantEffectOnKiller?.TraverseRecursively(visitor);
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class ListNodeEffectSettings : AttachedEffectSettings
    {
        public List<AttachedEffectSettings>? Effects { get; set; }

        /// <summary>
        /// A new instance starts with an empty list. A null set later is handled by the check in
        /// TraverseRecursively.
        /// </summary>
        public ListNodeEffectSettings()
        {
            Effects = new List<AttachedEffectSettings>();
        }

        /// <summary>
        /// Null entries inside the list are skipped by child?, so a list such as [a, null, b]
        /// visits a and then b.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            if (Effects != null)
                foreach (var child in Effects)
                    child?.TraverseRecursively(visitor);
        }
    }

    /// <summary>
    /// The three stacking event classes add no members. They share InstantEffect, Filter and
    /// traversal from the base and differ only in which concrete type is stored.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class OnAttackStackingEventEffectSettings : StackingEventEffectSettingsBase { }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class OnDamagedStackingEventEffectSettings : StackingEventEffectSettingsBase { }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class OnKillStackingEventEffectSettings : StackingEventEffectSettingsBase { }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class OutgoingDamageChangeByDistanceEffectSettings : AttachedEffectSettings
    {
        public List<AttackType> ApplyTo { get; set; } = new List<AttackType>();

        public float? MaxDistance { get; set; }

        /// <summary>
        /// Make() prefills ApplyTo with Melee, Range and Ability; new() leaves it empty and
        /// MaxDistance null.
        /// </summary>
        public static OutgoingDamageChangeByDistanceEffectSettings Make()
        {
            return new OutgoingDamageChangeByDistanceEffectSettings
            {
                ApplyTo = new List<AttackType>
                {
                    AttackType.Melee,
                    AttackType.Range,
                    AttackType.Ability,
                }
            };
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class OutgoingDamageModifierEffectSettings : AttachedEffectSettings
    {
        public List<AttackType> ApplyTo { get; set; } = new List<AttackType>();

        public EffectFloat AddModifier { get; set; }

        /// <summary>
        /// AddModifier, Add and AddHealthBased are each written only when their value differs from
        /// default(EffectFloat).
        /// </summary>
        public bool ShouldSerializeAddModifier()
        {
            return AddModifier != default;
        }

        public EffectFloat Add { get; set; }

        public bool ShouldSerializeAdd()
        {
            return Add != default;
        }

        public EffectFloat AddHealthBased { get; set; }

        public bool ShouldSerializeAddHealthBased()
        {
            return AddHealthBased != default;
        }

        [DefaultValue(0)]
        public int Count { get; set; }

        [DefaultValue(null)]
        public AttachedEffectSettings? OnStop { get; set; }

        [DefaultValue(1f)]
        public float Chance { get; set; }

        [DefaultValue(false)]
        public bool AfterAllDefense { get; set; }

        /// <summary>
        /// Chance is set to match DefaultValue(1f). Count and AfterAllDefense rely on the field
        /// defaults 0 and false, which match their attributes.
        /// </summary>
        public OutgoingDamageModifierEffectSettings()
        {
            Chance = 1f;
        }

        /// <summary>
        /// Forwards the visitor only to OnStop after the base call.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            OnStop?.TraverseRecursively(visitor);
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class PeriodicEffectSettings : AttachedEffectSettings
    {
        public EffectFloat TimerFirst { get; set; }

        /// <summary>
        /// TimerFirst and TimerPeriod are each written only when they differ from
        /// default(EffectFloat).
        /// </summary>
        public bool ShouldSerializeTimerFirst()
        {
            return TimerFirst != default;
        }

        public EffectFloat TimerPeriod { get; set; }

        public bool ShouldSerializeTimerPeriod()
        {
            return TimerPeriod != default;
        }

        [DefaultValue(null)]
        public EffectFloat? Count { get; set; }

        /// <summary>
        /// Because the check is HasValue rather than a comparison with default, a Count holding a
        /// zero EffectFloat is still written; only null is left out.
        /// </summary>
        public bool ShouldSerializeCount()
        {
            return Count.HasValue;
        }

        [DefaultValue(null)]
        public AttachedEffectSettings? PeriodicInstantEffect { get; set; }

        [DefaultValue(false)]
        public bool ReplaceTimersBasedOnCountAndBuffDuration { get; set; }

        /// <summary>
        /// Forwards the visitor only to PeriodicInstantEffect after the base call.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            PeriodicInstantEffect?.TraverseRecursively(visitor);
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class RaycastEffectSettings : AttachedEffectSettings
    {
        /// <summary>
        /// Target will be the first entity on its way to the line end
        /// </summary>
        public AttachedEffectSettings? InstantEffect { get; set; }
    }

    /// <summary>
    /// Select effect setting node based on relation between affected and impacted
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class RelationshipSelectorNodeEffectSettings : AttachedEffectSettings
    {
        public AttachedEffectSettings? Friend { get; set; }

        public AttachedEffectSettings? Enemy { get; set; }

        /// <summary>
        /// Friend is visited before Enemy, each only when it is non-null.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            Friend?.TraverseRecursively(visitor);
            Enemy?.TraverseRecursively(visitor);
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class RerouteDamageFromSelfToTargetEffectSettings : AttachedEffectSettings
    {
        public AttackSettingsV AttackSettings { get; set; }

        public float Modifier { get; set; }

        public bool ApplyToAbilities { get; set; }

        public bool ApplyToAttack { get; set; }

        public bool Inverse { get; set; }

        /// <summary>
        /// A new instance applies to both abilities and attacks with Modifier 1. Inverse stays
        /// false, and AttackSettings stays default, so it is not written.
        /// </summary>
        public RerouteDamageFromSelfToTargetEffectSettings()
        {
            ApplyToAbilities = true;
            ApplyToAttack = true;
            Modifier = 1f;
        }

        public bool ShouldSerializeAttackSettings()
        {
            return AttackSettings != default;
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class SequenceEffectSettings : AttachedEffectSettings
    {
        public List<AttachedEffectSettings>? InstantEffects { get; set; }

        public SequenceEffectSettings()
        {
            InstantEffects = new List<AttachedEffectSettings>();
        }

        /// <summary>
        /// Same traversal as ListNodeEffectSettings: the base call first, then non-null entries in
        /// list order.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            if (InstantEffects != null)
                foreach (var child in InstantEffects)
                    child?.TraverseRecursively(visitor);
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class ShieldEffectSettings : AttachedEffectSettings
    {
        public List<AttackType> ApplyTo { get; set; } = new List<AttackType>();

        /// <summary>
        /// Older version of the shield.
        /// </summary>
        public EffectFloat HitPointsK { get; set; }

        public EffectFloat HitPoints { get; set; }

        [DefaultValue(null)]
        public int? MaxAttacks { get; set; }

        /// <summary>
        /// Make() prefills ApplyTo with Melee, Range and Ability; new() leaves it empty and
        /// MaxAttacks null.
        /// </summary>
        public static ShieldEffectSettings Make()
        {
            return new ShieldEffectSettings
            {
                ApplyTo = new List<AttackType>
                {
                    AttackType.Melee,
                    AttackType.Range,
                    AttackType.Ability,
                }
            };
        }

        public AttachedEffectSettings? OnExplosionReplyEffect { get; set; }

        public AttachedEffectSettings? OnExplosionSelfEffect { get; set; }

        /// <summary>
        /// Visits OnExplosionReplyEffect before OnExplosionSelfEffect, each only when it is
        /// non-null.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            OnExplosionReplyEffect?.TraverseRecursively(visitor);
            OnExplosionSelfEffect?.TraverseRecursively(visitor);
        }
    }

    /// <summary>
    /// Lets causer of attack use different effect settings depending on subject's relation to causer
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class SourceTargetingMaskNodeEffectSettings : AttachedEffectSettings
    {
        public AttachedEffectSettings? Effect { get; set; }

        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            Effect?.TraverseRecursively(visitor);
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class SpawnItemEffectSettings : AttachedEffectSettings
    {
        /// <summary>
        /// The Type property reads and writes this field directly, with no extra logic.
        /// </summary>
        private LootableObjectType _type;

        public LootableObjectType Type
        {
            get => _type;
            set => _type = value;
        }

        /// <summary>
        /// Maximum spawning capacity
        /// </summary>
        [DefaultValue(null)]
        public int? MaxCount { get; set; }

        [DefaultValue(null)]
        public AttachedEffectSettings? TrapEffect { get; set; }

        [DefaultValue(null)]
        public BasicBuffSettings? AreaBuff { get; set; }

        [DefaultValue(0f)]
        public float Distance { get; set; }

        public RelationalTargets Targets { get; set; }

        [DefaultValue(false)]
        public bool DisableTrapSelfDestroy { get; set; }

        [DefaultValue(null)]
        public EffectFloat? OverrideDetectionRadius { get; set; }

        /// <summary>
        /// Forwards the visitor only to TrapEffect after the base call.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            TrapEffect?.TraverseRecursively(visitor);
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public abstract class StackingEventEffectSettingsBase : AttachedEffectSettings
    {
        public AttachedEffectSettings? InstantEffect { get; set; }

        /// <summary>
        /// Each new instance gets its own filter. It starts with Targets Hostile,
        /// MinDotFromSourceToSubject -1, and Distance and MaxTargets null.
        /// </summary>
        public TargetSearchingSettings Filter { get; set; } = new TargetSearchingSettings();

        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            InstantEffect?.TraverseRecursively(visitor);
        }
    }

    /// <summary>
    /// !!!Strong subject restriction (melee attacker, non-healer, ...)
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class StatsChangeEffectSettings : AttachedEffectSettings
    {
        public EffectStockV Add { get; set; }

        /// <summary>
        /// Add and AddK are each written only when they differ from default(EffectStockV).
        /// </summary>
        public bool ShouldSerializeAdd()
        {
            return Add != default;
        }

        /// <summary>
        /// Hundreds
        /// Base value of the increasing stat k = 1 + AddK
        /// </summary>
        public EffectStockV AddK { get; set; }

        public bool ShouldSerializeAddK()
        {
            return AddK != default;
        }

        /// <summary>
        /// Hundreds
        /// </summary>
        [DefaultValue(default(int))]
        public int ChargeTimeAdd { get; set; }

        /// <summary>
        /// Hundreds
        /// </summary>
        [DefaultValue(default(float))]
        public float ChargeTimeAddK { get; set; }

        [DefaultValue(default(float))]
        public float ChargeTimeAddSelfK { get; set; }
    }

    /// <summary>
    /// !!!STRONG SUBJECT RESTRICTION (to abilities only)
    /// !!!STRONG BUFF DEPENDENCY (should be in the not removable buff)
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class StunEffectSettings : AttachedEffectSettings
    {
        public bool AttackStun { get; set; }

        public bool CastStun { get; set; }

        public bool MovementStun { get; set; }

        /// <summary>
        /// A new instance has all three stun flags true. There are no DefaultValue attributes here,
        /// so the constructor alone sets these values.
        /// </summary>
        public StunEffectSettings()
        {
            AttackStun = true;
            CastStun = true;
            MovementStun = true;
        }
    }

    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class TargetSearchingSettings
    {
        public EffectFloat? Distance { get; set; }

        /// <summary>
        /// Written only when Distance holds a value, so null is left out of the output.
        /// </summary>
        public bool ShouldSerializeDistance()
        {
            return Distance.HasValue;
        }

        [DefaultValue(null)]
        public int? MaxTargets { get; set; }

        /// <summary>
        /// Null is left out both by this check and by DefaultValue(null); any number, including 0,
        /// is written.
        /// </summary>
        public bool ShouldSerializeMaxTargets()
        {
            return MaxTargets.HasValue;
        }

        [DefaultValue(TargetsOrderingDirection.None)]
        public TargetsOrderingDirection Ordering { get; set; }

        /// <summary>
        /// Set by initializer with no DefaultValue attribute, so a new instance holds Hostile
        /// rather than the enum's first member.
        /// </summary>
        public TargetRelationsType Targets { get; set; } = TargetRelationsType.Hostile;

        [DefaultValue(NullDotResolution.SourceAttackDot)]
        public NullDotResolution NullDotResolutionAction { get; set; }

        /// <summary>
        /// null - disables range check
        /// </summary>
        public float? MinDotFromSourceToSubject { get; set; } = -1;

        /// <summary>
        /// -1 is the implicit default and is not written. Nullable&lt;float&gt;.Equals returns
        /// false for null against -1f, so null is written like any other value; for example, 0.5f
        /// is written and -1f is not.
        /// </summary>
        public bool ShouldSerializeMinDotFromSourceToSubject()
        {
            return !MinDotFromSourceToSubject.Equals(-1f);
        }

        [DefaultValue(NullDistanceResolution.SourceAttackDistance)]
        public NullDistanceResolution NullDistanceResolutionAction { get; set; }
        
        /// <summary>
        /// None, SourceAttackDistance and SourceAttackDot are each the first member, value 0. A new
        /// instance therefore already matches the DefaultValue attributes on Ordering,
        /// NullDistanceResolutionAction and NullDotResolutionAction.
        /// </summary>
        [Serializable]
        public enum TargetsOrderingDirection
        {
            None,
            ClosestToFarthest,
            FarthestToClosest,
            LowestHpToHighest,
            HighestHpToLowest,
        }

        [Serializable]
        public enum NullDistanceResolution
        {
            SourceAttackDistance,
            UnlimitedDistance
        }

        [Serializable]
        public enum NullDotResolution
        {
            SourceAttackDot,
            UnlimitedDot
        }
    }

    /// <summary>
    /// !!!Is very strong-dependend on buff/ buff subscription
    /// !!!Valid for continuous buffs only
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public class TimedNoDamageBuffControlEffectSettings : AttachedEffectSettings
    {
        /// <summary>
        /// Should be base buff settings
        /// </summary>
        public AttachedEffectSettings? BuffEffect { get; set; }

        public string? BuffName { get; set; }

        public EffectFloat Timer { get; set; }

        /// <summary>
        /// Forwards the visitor only to BuffEffect after the base call; BuffName and Timer hold no
        /// child nodes.
        /// </summary>
        public override void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            base.TraverseRecursively(visitor);
            BuffEffect?.TraverseRecursively(visitor);
        }
    }
}
