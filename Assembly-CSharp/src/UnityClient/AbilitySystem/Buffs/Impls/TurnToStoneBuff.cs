/*
 * A turn-to-stone buff. It records each SkinnedMeshRenderer's material when it is built, then on
 * activation swaps in two stone materials loaded from Resources and stuns the owner. On
 * deactivation it restores the materials by index and clears the stun.
 */
using System.Collections.Generic;
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class TurnToStoneBuff : BasicBuff
	{
		private readonly SkinnedMeshRenderer[] _renderers;
		private readonly List<Material> _intitialMaterials = new List<Material>();
		private readonly string _path = "GameEntities/FX/FX_buffs/mage_turntostone/";

		public TurnToStoneBuff(BasicBuffSettings sharedSettings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(sharedSettings, hero, particles, buffActivateAnimatorParameter)
		{
			// The renderer order here fixes which index receives which material, both in Activate
			// and in the restore.
			_renderers = hero.Transform.ToUnityTransform().GetComponentsInChildren<SkinnedMeshRenderer>();
			SimpleLogger.Logger.Log("Transform = " + hero.Transform.ToUnityTransform().name);
			SimpleLogger.Logger.Log("Renderer count = " + _renderers.Length);
			foreach (var unityObjRenderer in _renderers)
			{
				_intitialMaterials.Add(unityObjRenderer.material);
			}
		}

		internal override void Activate()
		{
			base.Activate();
			var matTop = Resources.Load(_path + "mage_match_turntostone", typeof(Material)) as Material;
			var matBody = Resources.Load(_path + "mage_stuff_match_turntostone", typeof(Material)) as Material;
			// Needs at least three renderers: indices 0 and 2 get the body material and index 1
			// gets the top material.
			_renderers[0].material = matBody;
			_renderers[1].material = matTop;
			_renderers[2].material = matBody;
			SimpleLogger.Logger.Log();
			Owner.Stunned = true;
		}

		internal override void Deactivate()
		{
			base.Deactivate();
			for (int i = 0; i < _renderers.Length; i++)
			{
				// Index i matches the order in which the constructor captured the materials.
				_renderers[i].material = _intitialMaterials[i];
			}
			Owner.Stunned = false;
			SimpleLogger.Logger.Log();
		}
	}
}
