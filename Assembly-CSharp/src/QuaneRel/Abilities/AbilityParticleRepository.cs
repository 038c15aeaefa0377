/*
 * Loads, instantiates and indexes one particle per hero per selected ability, keyed by ability id
 * and actor id. CreateAbilityParticlesForAllHeroes must run before AbilityFactory calls
 * GetParticleByAbilityId, which otherwise returns null. Prefabs are found under Resources by hero
 * class name and ability name. A missing prefab is skipped without logging.
 */
using QuaneRel.Common;
using QuaneRel.Db.Model.AbilitySettings;
using System.Collections.Generic;
using UniRx;
using UnityClient;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace QuaneRel.Abilities
{
    public class AbilityParticleRepository
    {
        /// <summary>
        /// The full prefab path is this prefix, the class name, a slash and the ability name; for
        /// example, class Rogue and ability Ambush give GameEntities/FX/FX_abilities/Rogue/Ambush.
        /// </summary>
        private const string abilityPrefabsPath = "GameEntities/FX/FX_abilities/";

        private readonly INetworkManager _networkManager;
        private readonly Dictionary<AbilityActorInfo, AbilityParticle> _particles =
            new Dictionary<AbilityActorInfo, AbilityParticle>();

        public AbilityParticleRepository(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void CreateAbilityParticlesForAllHeroes(List<Hero> heroes)
        {
            foreach (var hero in heroes)
            {
                for (int i = 0; i < hero.Info.SelectedAbilities.Length; i++)
                {
                    var abilityId = hero.Info.SelectedAbilities[i];
                    var particle = CreateAbilityParticle(hero, abilityId);
                    if (particle != null)
                    {
                        // Dictionary.Add throws ArgumentException on a duplicate key, so the same
                        // ability id listed twice for one hero, or a second call with the same
                        // heroes, fails here.
                        _particles.Add(new AbilityActorInfo(abilityId, hero.ActorId), particle);
                    }
                }
            }
        }

        private AbilityParticle CreateAbilityParticle(
            Hero owner, 
            int abilityId)
        {
            var heroClassName = _networkManager.Client.StaticData.Classes[owner.CharacterClassId].Name;
            var abilityName = _networkManager.Client.StaticData.Abilities[abilityId].DbEntity.Name;

            var abilityPrefab = Resources.Load<AbilityParticle>(abilityPrefabsPath + heroClassName + "/" + abilityName);

            if (abilityPrefab == null)
            {
                return null;
            }

            var particle = MonoBehaviour.Instantiate(abilityPrefab);

            if (particle == null)
            {
                Debug.LogError(abilityName + ", particle null");
                return null;
            }

            particle.AbilityId = abilityId;
            // The instance is bound to the owner's Unity transform once, at load time, before any
            // controller receives it.
            particle.SetOwnerOrTarget(owner.Transform.ToUnityTransform());

            return particle;
        }

        public AbilityParticle GetParticleByAbilityId(int abilityId, int actorId)
        {
            var pair = new AbilityActorInfo(abilityId, actorId);

            if (_particles.ContainsKey(pair))
            {
                return _particles[pair];
            }

            return null;
        }

        /// <summary>
        /// A dictionary key pairing ability id with actor id. Equals and GetHashCode both use the
        /// two values, so the fresh instance built in GetParticleByAbilityId finds the stored
        /// entry. Changing the settable properties of a stored key would leave it in the wrong hash
        /// bucket.
        /// </summary>
        class AbilityActorInfo
        {
            public AbilityActorInfo(int abilityId, int actorId)
            {
                AbilityId = abilityId;
                ActorId = actorId;
            }

            public int AbilityId { get; set; }
            public int ActorId { get; set; }

            public override bool Equals(object obj)
            {
                var other = obj as AbilityActorInfo;
                return other != null && other.AbilityId == AbilityId && other.ActorId == ActorId;
            }

            public override int GetHashCode()
            {
                // For example, ability 2 and actor 3 give 794 ^ 3 = 793.
                return (AbilityId * 397) ^ ActorId;
            }
        }
    }
}
