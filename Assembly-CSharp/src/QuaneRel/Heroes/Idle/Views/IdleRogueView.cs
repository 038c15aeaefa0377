/*
 * Menu idle view of the rogue hero, built from its resource prefab. At construction it registers a
 * RogueArmory sound source with AudioManager, and Destroy removes it. Armor, demo and level-up
 * animations each play their sound with last argument 0 and then 1 before running the base
 * animation.
 */
using UnityEngine;
using System;
using UnityClient.Store.Armors;
using QuaneRel.Shared;
using QuaneRel.Socials;
using static CharacterArmorySound;
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
	public class IdleRogueView : BaseIdleView
	{
		CustomAudioSource<RogueArmory> _armorySource;

		public IdleRogueView([Resource("GameEntities/IdleHeroes/Rogue_menu")]TestableGameObject knight) : base (knight) 
		{
			_armorySource = AudioManager.Instance.RegisterArmorySource<RogueArmory>(_source);
		}

		public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
		{
			if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
			{
				// Parsing happens only after CheckSoundName accepts the title. Enum.Parse maps the
				// title to the RogueArmory member of the same name and throws if none matches.
				var armory = (RogueArmory)System.Enum.Parse(typeof(RogueArmory), armor.Title);

				_armorySource.PlaySound(armory, false, 0);
				_armorySource.PlaySound(armory, false, 1);
			}

			base.PlayArmorAnimation(armor);
		}

		public override void PlayDemoAnimation()
		{
			// A non-interactable view skips both the tap sound and the base demo animation.
			if(!Interactable)
				return;

			_armorySource.PlaySound(RogueArmory.Tap, false, 0);
			_armorySource.PlaySound(RogueArmory.Tap, false, 1);
			base.PlayDemoAnimation();
		}

		public override void PlayLevelUpAnimation()
		{
			_armorySource.PlaySound(RogueArmory.Win, false, 0);
			_armorySource.PlaySound(RogueArmory.Win, false, 1);
			base.PlayLevelUpAnimation();
		}

		public override void Destroy()
		{
			AudioManager.Instance.RemoveSource(_armorySource);
			base.Destroy();
		}
	}
}
