/*
 * Holds the client-side state of one buff on a room actor: the settings it was created with, the
 * ability that caused it, its upgrade level, when its timer started and whether it is still
 * active. Only code in the same assembly can create or deactivate it, and subscribers learn that
 * it ended through OnDeactivated.
 */
using System;
using QuaneRel.Common;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Shared;

namespace QuaneRel.Client
{
    public class ActorBuff
    {
        public BasicBuffSettings SharedSettings { get; }
        /// <summary>
        /// Set to the creation time by the constructor, then rewritten when the buff's timer is
        /// restarted.
        /// </summary>
        public DateTime TimerStartedAtUtc { get; set; }
        public QuaneRelRoomActor Actor { get; }
        public bool IsActive { get; private set; }
        public event TypedEventHandler<ActorBuff> OnDeactivated;
        public object UserObject { get; set; }
        public ComplexAbilitySettings SourceAbility { get; }
        public bool IsSourceAbilityBoosted { get; }
        public int UpgradeLevel { get; }
        /// <summary>
        /// Filled in just before Deactivate, so OnDeactivated handlers can read who or what ended
        /// the buff.
        /// </summary>
        public int DeactivatorEffectActorNr { get; internal set; }
        public int DeactivatorEffectAbilityId { get; internal set; }

        internal ushort InstanceId { get; }

        internal ActorBuff(QuaneRelRoomActor actor, BasicBuffSettings sharedSettings, ushort instanceId, ComplexAbilitySettings sourceAbility, bool isSourceAbilityBoosted, int upgradeLevel, DateTime now)
        {
            IsSourceAbilityBoosted = isSourceAbilityBoosted;
            UpgradeLevel = upgradeLevel;
            SourceAbility = sourceAbility;
            InstanceId = instanceId;
            Actor = actor;
            SharedSettings = sharedSettings;
            TimerStartedAtUtc = now;
            IsActive = true;
        }

        /// <summary>
        /// Only the first call raises OnDeactivated; later calls find IsActive false and return at
        /// once.
        /// </summary>
        internal void Deactivate()
        {
            if (!IsActive)
                return;
            IsActive = false;
            OnDeactivated.Raise(this);
        }
    }
}
