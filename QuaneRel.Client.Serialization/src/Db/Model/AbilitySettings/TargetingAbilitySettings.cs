/*
 * Describes an ability aimed at a target: an optional maximum activation distance plus a list of
 * target effect settings. Both constructors start that list empty. Traversal visits the base
 * ability's effects first, then each non-null target effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AqlaSerializer;
using QuaneRel.Db.Model.EffectSettings;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.AbilitySettings
{

	[Serializable]
	[SerializableType(ModelId = DbModel.Id)]
	public class TargetingAbilitySettings : BasicAbilitySettings
	{
		[DefaultValue(null)]
		public EffectFloat? MaxActivationDistance { get; set; }

		public List<AttachedEffectSettings> TargetEffects { get; set; }

		void Init()
		{
			TargetEffects = new List<AttachedEffectSettings>();
		}

		#region Ctor

		public TargetingAbilitySettings()
		{
			Init();
		}

		public TargetingAbilitySettings(Ability ability)
			: base(ability)
		{
			Init();
		}


		#endregion

		public override void TraverseRecursively(IEffectNodeVisitor visitor)
		{
			base.TraverseRecursively(visitor);
			if (TargetEffects != null)
				foreach (var a in TargetEffects)
				{
					if (a != null)
						a.TraverseRecursively(visitor);
				}
		}

	}
}
