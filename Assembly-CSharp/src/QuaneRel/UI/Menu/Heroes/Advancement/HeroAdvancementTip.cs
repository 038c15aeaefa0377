/*
 * Shows a one-time tutorial tip about hero advancement. The tip appears when a character has
 * reached the maximum level of its current tier but not the overall maximum level. Setting Visible
 * to true shows it at once and plays "in". Setting it to false plays "out" and clears the visible
 * flag seven frames later, so Animator must be bound before Visible is assigned. Later and
 * OpenAdvancementPopup both hide the tip and invoke OnClose; the latter also opens the gold tier
 * popup.
 */
using UnityEngine;
using System;

using UnityClient;

using EZData;
using UniRx;

using QuaneRel.Utils;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.UI.Menu.Heroes.Advancement
{
	public class HeroAdvancementTip : EZData.Context
	{
		#region Properties Definition
		
		public EZData.Property<string> Description1Property {
			get {
				return _privateDescription1Property;
			}
		}
		public string Description1 { 
			get { 
				return Description1Property.GetValue();	
			}
			set { 
				Description1Property.SetValue(value);
			}
		}
		private readonly EZData.Property<string> _privateDescription1Property = new EZData.Property<string>();

		public EZData.Property<string> Description2Property {
			get {
				return _privateDescription2Property;
			}
		}
		public string Description2 { 
			get { 
				return Description2Property.GetValue();	
			}
			set { 
				Description2Property.SetValue(value);
			}
		}
		private readonly EZData.Property<string> _privateDescription2Property = new EZData.Property<string>();
		

		
		
		
		public EZData.Property<bool> VisibleProperty {
			get {
				return _privateVisibleProperty;
			}
		}
		public bool Visible { 
			get { 
				return VisibleProperty.GetValue();	
			}
			set { 
				if (value)
				{
					VisibleProperty.SetValue(true);

					Animator.SetBool("out", false);
					Animator.SetBool("in", true);
				}
				else
				{
					Animator.SetBool("in", false);
					Animator.SetBool("out", true);
                                        
					// The visible flag stays true until the "out" animation has had seven frames
					// to play. The subscription is stored before the delayed callback runs, so the
					// callback can dispose itself.
					_animDisposable = UniRx.Observable.TimerFrame(7, UniRx.FrameCountType.Update).Subscribe(_ =>
				                                                                          {
					VisibleProperty.SetValue(false);

					_animDisposable.Dispose();}
					);
				}

			}
		}
		private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
		#endregion
		/// <summary>
		/// Invoked after the tip starts hiding, whether the player picks Later or opens the
		/// advancement popup.
		/// </summary>
		public Action OnClose;

		private readonly UnityClient.INetworkManager _networkManager;

		public EZData.Collection<HeroElementStar> Stars {
			get {
				return _privateStars;
			}
		}
		private readonly EZData.Collection<HeroElementStar> _privateStars = new EZData.Collection<HeroElementStar>();

		public EZData.Property<UnityEngine.Animator> AnimatorProperty {
			get {
				return _privateAnimatorProperty;
			}
		}
		public UnityEngine.Animator Animator { 
			get { 
				return AnimatorProperty.GetValue();	
			}
			set { 
				AnimatorProperty.SetValue(value);
			}
		}
		private readonly EZData.Property<UnityEngine.Animator> _privateAnimatorProperty = new EZData.Property<UnityEngine.Animator>();

		System.IDisposable _animDisposable = UniRx.Disposable.Empty;



		public HeroAdvancementTip (UnityClient.INetworkManager networkManager)
		{
			_networkManager = networkManager;
		}

		/// <summary>
		/// Injected by property, so it is set only after construction; OpenAdvancementPopup depends
		/// on it.
		/// </summary>
		[Ninject.Inject]
		public UnlockTierForCrystalsPopup UnlockTierForCrystalsPopup {get;set;}

		public void Later ()
		{
			Visible = false;
			if (OnClose != null)
				OnClose ();
		}

		/// <summary>
		/// Returns true only when it actually shows the tip. It returns false if the tip was shown
		/// before, if the character is at maximum level, or if the character has not yet reached
		/// its tier's level cap.
		/// </summary>
		public bool TryAutomaticallyShow (Character character)
		{
			var advancementTutorialTipAutomaticallyShowed = UnityEngine.PlayerPrefs.GetInt("AdvancementTutorialTipAutomaticallyShowed", 0);
			if (advancementTutorialTipAutomaticallyShowed == 1)
				return false;

			if (BalanceUtils.CharacterReachedMaxLevel(_networkManager, character))
				return false;

			if (!BalanceUtils.CharacterReachedfMaxLevelInTier (_networkManager, character))
				return false;

            
            // The flag is saved before the tip is shown, so the tip appears automatically at most
            // once for as long as this preference is kept.
            UnityEngine.PlayerPrefs.SetInt("AdvancementTutorialTipAutomaticallyShowed", 1);
            UnityEngine.PlayerPrefs.Save();

			var heroName = Language.Get(character.PublicInfo.Class.Name.ToUpper()+"_FULLNAME", "localization");
			Description1 = string.Format(Language.Get("HERO_ADVANCMENT_TUTORIAL_DESCR1", "localization"), heroName);
			Description2 = string.Format(Language.Get("HERO_ADVANCMENT_TUTORIAL_DESCR2", "localization"), heroName);
            
			Stars.Clear ();
			// Draws one active star per tier reached: a NewTierMaxNr of 2 gives three stars, all
			// without the visual effect.
			for (int i = 0; i < character.PublicInfo.NewTierMaxNr + 1; i++) 
			{
				Stars.Add (new HeroElementStar () { EnableVfx = false, IsActive = true });
			}

			Visible = true;
            return true;
        }

        public void OpenAdvancementPopup ()
		{
			Visible = false;
			if (OnClose != null)
				OnClose ();

			UnlockTierForCrystalsPopup.Show ();
		}
	}
}
