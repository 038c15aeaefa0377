/*
 * Pre-instantiates hit-effect particles into the shared ParticlesPool. For each hero and each
 * selected ability it loads the class-specific hit prefab and creates a fixed number of copies.
 * Each copy is parented under the pool, handed the pool, and named with the lower-cased ability
 * name. Nothing is returned or stored in this class.
 */
using System.Collections.Generic;
using QuaneRel.Abilities;
using UnityClient;
using UnityClient.AbilitySystem;
using UnityEngine;
using UnityClient.Heroes.Models;
using QuaneRel.Common;

namespace QuaneRel.Abilities
{
    public class HitParticlesHandler
    {
        private const string hitsPrefabsPath = "GameEntities/FX/FX_abilities_hits/";

        private readonly INetworkManager _networkManager;

        public HitParticlesHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void BuildHitParticlesForAllHeroes(List<Hero> heroes)
        {
            // Copies per ability per hero; for example, two heroes with three abilities each
            // produce 30 instances, even if both heroes share abilities.
            const int COUNT = 5;

            foreach (var hero in heroes)
            {
                var heroClassName = _networkManager.Client.StaticData.Classes[hero.CharacterClassId].Name;

                for (var i = 0; i < hero.Info.SelectedAbilities.Length; i++)
                {
                    var ability = _networkManager.Client.StaticData.Abilities[hero.Info.SelectedAbilities[i]];
                    var particleName = ability.DbEntity.Name;
                    BuildAbilityHitParticles(heroClassName, particleName, COUNT);
                }
            }
        }

        private void BuildAbilityHitParticles(string heroClassName, string abilityName, int count)
        {
            var particlePrefab = LoadHitParticlePrefab(heroClassName, abilityName);

            if (particlePrefab == null)
            {
                // A missing prefab logs an error and skips only this ability; the remaining
                // abilities still build.
                Debug.LogError("Can't load particle " + abilityName);
                return;
            }

            var parent = ParticlesPool.Instance.transform;

            for (int i = 0; i < count; i++)
            {
                var particle = MonoBehaviour.Instantiate(particlePrefab);

                particle.SetInitialParent(parent);
                // For example, ability Ambush yields copies named "ambush".
                particle.name = abilityName.ToLower();
                particle.SetParticlesPool(ParticlesPool.Instance);
            }
        }

        private AbilityHitParticle LoadHitParticlePrefab(string actorName, string particleName)
        {
            // For example, class Warrior and ability Hamstring load
            // GameEntities/FX/FX_abilities_hits/Warrior/Hamstring_hit.
            var path = hitsPrefabsPath + actorName + "/" + particleName + "_hit";
            return Resources.Load<AbilityHitParticle>(path);
        }
    }
}
