/*
 * An obsolete pool of in-match abilities. It hands out an ability for an ability entity or a range
 * preview, releases abilities and puts them in cooldown. It answers whether an ability is already
 * active, for a given owner actor or for any owner, and whether it is in cooldown for an owner.
 */
using System;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityClient.GameMatch.Abilities;
using UnityClient.Unsorted;

namespace UnityClient.PoolManager
{
    [Obsolete("Use AbilityParticlesHandler instead")]
    public interface IAbilityPool : IInitializable, IDestoyable
    {
        IGameAbility GetRangePreview();

        IGameAbility GetGameAbilityByEntity(Ability ability);

        bool Release(IGameAbility ability);

        bool AbilityAlreadyActivated(int abilityId, int ownerActorId);

        bool AbilityAlreadyActivated(int abilityId);

        bool PutInCooldown(IGameAbility ability);

        bool AbilityInCooldown(int abilityId, int ownerActorId);
    }
}
