/*
 * Describes a buff controller. It exposes whether the effect is a buff, whether it is permanent,
 * its shared settings, magnitude and description, and the ability it came from. It also has events
 * for activation, deactivation and changes to the duration timer and progress.
 */
using QuaneRel.Db.Model.BuffSettings;
using System;

namespace UnityClient.AbilitySystem.Buffs
{
    public interface IBasicBuffController
    {
        bool IsBuff { get; }
        BasicBuffSettings SharedSettings { get; }
        bool IsPermanently { get; }

        event Action Buff_OnActivate;
        event Action Buff_OnDeactivate;
        event Action<float> Buff_OnDurationTimerChanged;
        event Action<float> Buff_OnDurationProgressChanged;

        float BuffMagnitude { get; }
        string Description { get; }
        int SourceAbilityId { get; }
    }
}
