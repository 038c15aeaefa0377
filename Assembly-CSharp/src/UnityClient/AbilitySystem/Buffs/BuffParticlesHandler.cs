/*
 * Pre-instantiates buff particles into the shared ParticlesPool from buff settings. Configure
 * walks each buff's tags and uses the part before the first underscore as the particle name. It
 * builds one copy per tag, or one per player in the current game when the tag contains "all".
 * Prefabs are searched by class id from 0 upward under that class's folder. An id that is not a
 * known class falls back to the buff root folder, and the first prefab found wins.
 */
using System.Collections.Generic;
using QuaneRel.Abilities;
using UnityClient.AbilitySystem.Buffs;
using QuaneRel.Db.Model.BuffSettings;
using UnityEngine;

namespace UnityClient.AbilitySystem.Buffs
{
    public class BuffParticlesHandler
    {
        private const string buffPrefabsPath = "GameEntities/FX/FX_buffs/";
        private const string buffParentName = "BuffPool";

        private Dictionary<string, int> _buffsNamesCount;
        private readonly INetworkManager _networkManager;

        public BuffParticlesHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public BuffParticlesHandler Configure(BasicBuffSettings[] buffs)
        {
            foreach (var buff in buffs)
            {
                foreach (var tag in buff.Tags)
                {
                    // Contains matches anywhere in the tag, so "shield_all" in a 4-player game
                    // builds 4 copies of "shield", and a tag such as "fireball" also counts.
                    var count = 
                        tag.Contains("all") 
                        ? _networkManager.Client.GameService.CurrentGame.PlayerCount 
                        : (byte)1;

                    for (int i = 0, len = count; i < len; i++)
                    {
                        // Split('_')[0] is the whole tag when it has no underscore.
                        BuildBuffParticles(tag.Split('_')[0]);
                    }
                }
            }

            return this;
        }

        public void BuildBuffParticles(string particleName)
        {
            BuffParticle particle = null;

            int i = 0;
            // Ids 0 to Count-1 are tried in order. For example, with classes keyed 1, 2 and 3, id
            // 0 hits the root folder, ids 1 and 2 their class folders, and class 3's folder is
            // never searched.
            for (; i < _networkManager.Client.StaticData.Classes.Count; i++)
            {
                particle = LoadParticlePrefab(particleName, i);
                if (particle != null)
                {
                    break;
                }
            }

            if (particle == null)
            {
                Debug.LogError("BuildBuffParticles -> prefab null, " + particleName);
                return;
            }

            var instance = MonoBehaviour.Instantiate(particle);

            if (instance == null)
            {
                return;
            }

            instance.SetInitialParent(ParticlesPool.Instance.transform);
            // This overload lower-cases the instance name, while the counted overload keeps the
            // name as given.
            instance.name = particleName.ToLower();
            instance.SetParticlesPool(ParticlesPool.Instance);
        }

        /// <summary>
        /// Builds count copies of the first prefab found by the same class search. A failed
        /// Instantiate stops the loop, leaving any earlier copies in place.
        /// </summary>
        public void BuildBuffParticles(string particleName, int count, int actorId)
        {
            BuffParticle particle = null;

            int i = 0;
            for (; i < _networkManager.Client.StaticData.Classes.Count; i++)
            {
                particle = LoadParticlePrefab(particleName, i);
                if (particle != null)
                {
                    break;
                }
            }

            if (particle == null)
            {
                Debug.LogError("BuildBuffParticles -> prefab null, " + particleName);
                return;
            }

            var parent = ParticlesPool.Instance.transform;

            for (int j = 0; j < count; j++)
            {
                Debug.Log("prefab , " + particle.name);

                var instance = MonoBehaviour.Instantiate(particle);

                if (instance == null)
                {
                    return;
                }

                instance.SetInitialParent(parent);
                instance.name = particleName;
                instance.SetParticlesPool(ParticlesPool.Instance);
            }
        }

        private BuffParticle LoadParticlePrefab(string particleName, int actorId)
        {
            // An id that is not a class key leaves the folder empty, so "shield" loads
            // GameEntities/FX/FX_buffs/shield.
            string heroClassName = string.Empty;
            if (_networkManager.Client.StaticData.Classes.ContainsKey(actorId))
                heroClassName = _networkManager.Client.StaticData.Classes[actorId].Name + "/";

            var path = buffPrefabsPath + heroClassName + particleName;
            return Resources.Load<BuffParticle>(path);
        }
    }
}
