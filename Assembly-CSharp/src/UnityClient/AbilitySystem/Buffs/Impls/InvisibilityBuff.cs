/*
 * Makes the rogue hero look invisible and untargetable while the buff is active. The constructor
 * records every skinned mesh renderer under the hero together with its current material. Activate
 * swaps the first two renderers to invisibility materials loaded from Resources and blocks
 * targeting. Deactivate puts each recorded material back by index and allows targeting again.
 */
using System.Collections.Generic;
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
    public class InvisibilityBuff : BasicBuff
    {
        private readonly SkinnedMeshRenderer[] _renderers;
        private readonly List<Material> _intitialMaterials = new List<Material>();

        private readonly string _path = "GameEntities/FX/FX_buffs/rogue_invisibility/";

        public InvisibilityBuff(BasicBuffSettings sharedSettings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(sharedSettings, hero, particles, buffActivateAnimatorParameter)
        {
            _renderers = hero.Transform.ToUnityTransform().GetComponentsInChildren<SkinnedMeshRenderer>();
            SimpleLogger.Logger.Log("Transform = " + hero.Transform.ToUnityTransform().name);
            SimpleLogger.Logger.Log("Renderer count = " + _renderers.Length);
            foreach (var renderer in _renderers)
            {
                _intitialMaterials.Add(renderer.material);
            }
        }

        internal override void Activate()
        {
            base.Activate();
            var bodyMaterial = (Material)Resources.Load(_path + "rogue_body_invisibility", typeof(Material));
            var weaponMaterial = (Material)Resources.Load(_path + "rogue_weapons_invisibility", typeof(Material));

            // Assumes at least two renderers, with the weapon mesh first and the body second in
            // GetComponentsInChildren order.
            _renderers[0].material = weaponMaterial;
            _renderers[1].material = bodyMaterial;
            Owner.CanBeTargeted.Value = false; //если закомментировать, то стелс не действует на вход другого игрока
            SimpleLogger.Logger.Log();
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            for (var i = 0; i < _renderers.Length; i++)
            {
                // Index i matches the order in which the constructor stored the materials.
                _renderers[i].material = _intitialMaterials[i];
            }
            Owner.CanBeTargeted.Value = true;
            SimpleLogger.Logger.Log();
        }
    }
}
