/*
 * Fills an EZData binding context for a tutorial splash screen. PrepareSplash must run before
 * ShowSplash. It loads localized tip strings, reads the selected character's class from the
 * network manager to load icons and the splash texture, then turns on one tip group for the chosen
 * splash type and leaves the splash hidden. For the talents splash it also rebuilds ActiveTalents
 * and BuffList from the equipped talents, wrapping controllers created for a new Hero(1f, 1f) in
 * HUD contexts. ShowSplash and HideSplash only flip the visibility property, and DestroySplash
 * empties both collections.
 */
using UnityEngine;
using System.Collections.Generic;
using EZData;
using UnityClient;
using UnityClient.AbilitySystem.ActiveTalents;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.Heroes.Models;
using QuaneRel.Utils;
using QuaneRel.Talents;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.BuffSettings;
using IoC;

public class TutorialSplashContext : Context 
{

	/// <summary>
	/// Chooses which tip group PrepareSplash turns on; Talents also fills the talent lists.
	/// </summary>
	public enum SplashType
	{
		FirstBattle,
		Talents
	}

	private UnityClient.Heroes.Models.Hero _hero;
	/// <summary>
	/// Assigned by CheckForNetworkManager at the start of PrepareData, so it is null until the
	/// first PrepareSplash.
	/// </summary>
	private INetworkManager _networkManager;
	
	// Tips text keys
	private const string	_ACTIVE_TALENTS_TIP_KEY = "TUT_SPLASH_ACTIVE_TALENTS";
	private const string	_PASSIVE_TALENTS_TIP_KEY = "TUT_SPLASH_PASSIVE_TALENTS";
	private const string	_MOVE_TIP_KEY = "TUT_SPLASH_JOYSTICK";
	private const string	_ATTACK_TIP_KEY = "TUT_SPLASH_ATTACK";
	private const string	_PROTECT_FLAG_TIP_KEY = "TUT_SPLASH_PROTECT_FLAG";
	private const string	_GET_ENEMY_FLAG_TIP_KEY = "TUT_SPLASH_GET_ENEMY_FLAG";
	/// <summary>
	/// InitTipsText looks up every tip key in this single sheet.
	/// </summary>
	private const string	_LOCALIZATION_SHEET = "localization";

	#region Splash data

	/// <summary>
	/// The readonly collections are cleared and refilled in place, never replaced, so a view bound
	/// to them keeps the same instance.
	/// </summary>
	private readonly Collection<BuffHudContext> _privateBuffList = new Collection<BuffHudContext>();
	public Collection<BuffHudContext> BuffList
	{
		get { return this._privateBuffList; }
	}

	private readonly Collection<HudAbilityContext> _privateActiveTalents = new Collection<HudAbilityContext>();
	public Collection<HudAbilityContext> ActiveTalents
	{
		get
		{
			return this._privateActiveTalents;
		}
	}

	/// <summary>
	/// Each bindable value is a Property&lt;T&gt; exposed twice: the Property itself for a view to
	/// bind to, and a plain wrapper that reads and writes through GetValue and SetValue.
	/// </summary>
	private readonly Property<bool> _privateNoActiveTalentsProperty = new Property<bool>();
	public Property<bool> NoActiveTalentsProperty
	{
		get { return this._privateNoActiveTalentsProperty; }
	}

	/// <summary>
	/// Written only by PrepareTalentsData.
	/// </summary>
	public bool NoActiveTalents
	{
		get { return this.NoActiveTalentsProperty.GetValue(); }

		set { this.NoActiveTalentsProperty.SetValue(value); }
	}

	private readonly Property<string> _privateClassIconProperty = new Property<string>();
	public Property<string> ClassIconProperty
	{
		get { return this._privateClassIconProperty; }
	}

	/// <summary>
	/// Holds the numeric class id as text, e.g. class id 3 becomes "3".
	/// </summary>
	public string ClassIcon
	{
		get { return this.ClassIconProperty.GetValue(); }

		set { this.ClassIconProperty.SetValue(value); }
	}

	private readonly Property<Texture2D> _privateAttackBtnIconProperty = new Property<Texture2D>();
	public Property<Texture2D> AttackBtnIconProperty
	{
		get { return this._privateAttackBtnIconProperty; }
	}

	public Texture2D AttackBtnIcon
	{
		get { return this.AttackBtnIconProperty.GetValue(); }

		set { this.AttackBtnIconProperty.SetValue(value); }
	}

	private readonly Property<Texture2D> _privateWarriorIconProperty = new Property<Texture2D>();
	public Property<Texture2D> WarriorIconProperty
	{
		get { return this._privateWarriorIconProperty; }
	}

	public Texture2D WarriorIcon
	{
		get { return this.WarriorIconProperty.GetValue(); }

		set { this.WarriorIconProperty.SetValue(value); }
	}

	private readonly Property<Texture2D> _privateSplashImagesProperty = new Property<Texture2D>();
	public Property<Texture2D> SplashImagesProperty
	{
		get { return this._privateSplashImagesProperty; }
	}

	public Texture2D SplashImages
	{
		get { return this.SplashImagesProperty.GetValue(); }

		set { this.SplashImagesProperty.SetValue(value); }
	}

	/// <summary>
	/// Only ShowSplash sets this to true; both prepare paths set it to false, so a prepared splash
	/// stays hidden until it is shown.
	/// </summary>
	private readonly Property<bool> _privateSplashVisabilityProperty = new Property<bool>();
	public Property<bool> SplashVisabilityProperty
	{
		get { return this._privateSplashVisabilityProperty; }
	}

	public bool SplashVisability
	{
		get { return this.SplashVisabilityProperty.GetValue(); }
		
		set { this.SplashVisabilityProperty.SetValue(value); }
	}

	/// <summary>
	/// The first and second tip groups are set as a pair; after PrepareSplash with either type,
	/// exactly one of them is true.
	/// </summary>
	private readonly Property<bool> _privateFirstTipsVisabilityProperty = new Property<bool>();
	public Property<bool> FirstTipsVisabilityProperty
	{
		get { return this._privateFirstTipsVisabilityProperty; }
	}

	public bool FirstTipsVisability
	{
		get { return this.FirstTipsVisabilityProperty.GetValue(); }
		
		set { this.FirstTipsVisabilityProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateSecondTipsVisabilityProperty = new Property<bool>();
	public Property<bool> SecondTipsVisabilityProperty
	{
		get { return this._privateSecondTipsVisabilityProperty; }
	}

	public bool SecondTipsVisability
	{
		get { return this.SecondTipsVisabilityProperty.GetValue(); }
		
		set { this.SecondTipsVisabilityProperty.SetValue(value); }
	}

	private readonly Property<string> _privatePassiveTalentsTipProperty = new Property<string>();
	public Property<string> PassiveTalentsTipProperty
	{
		get { return this._privatePassiveTalentsTipProperty; }
	}

	public string PassiveTalentsTip
	{
		get { return this.PassiveTalentsTipProperty.GetValue(); }
		
		set { this.PassiveTalentsTipProperty.SetValue(value); }
	}

	private readonly Property<string> _privateActiveTalentsTipProperty = new Property<string>();
	public Property<string> ActiveTalentsTipProperty
	{
		get { return this._privateActiveTalentsTipProperty; }
	}

	public string ActiveTalentsTip
	{
		get { return this.ActiveTalentsTipProperty.GetValue(); }
		
		set { this.ActiveTalentsTipProperty.SetValue(value); }
	}

	private readonly Property<string> _privateMoveTipProperty = new Property<string>();
	public Property<string> MoveTipProperty
	{
		get { return this._privateMoveTipProperty; }
	}

	public string MoveTip
	{
		get { return this.MoveTipProperty.GetValue(); }
		
		set { this.MoveTipProperty.SetValue(value); }
	}

	private readonly Property<string> _privateAttackTipProperty = new Property<string>();
	public Property<string> AttackTipProperty
	{
		get { return this._privateAttackTipProperty; }
	}

	public string AttackTip
	{
		get { return this.AttackTipProperty.GetValue(); }
		
		set { this.AttackTipProperty.SetValue(value); }
	}

	private readonly Property<string> _privateProtectFlagTipProperty = new Property<string>();
	public Property<string> ProtectFlagTipProperty
	{
		get { return this._privateProtectFlagTipProperty; }
	}

	public string ProtectFlagTip
	{
		get { return this.ProtectFlagTipProperty.GetValue(); }
		
		set { this.ProtectFlagTipProperty.SetValue(value); }
	}

	private readonly Property<string> _privateGetEnemyFlagTipProperty = new Property<string>();
	public Property<string> GetEnemyFlagTipProperty
	{
		get { return this._privateGetEnemyFlagTipProperty; }
	}

	public string GetEnemyFlagTip
	{
		get { return this.GetEnemyFlagTipProperty.GetValue(); }
		
		set { this.GetEnemyFlagTipProperty.SetValue(value); }
	}
	#endregion

	/// <summary>
	/// Re-reads all six tip strings on every PrepareSplash call instead of caching them.
	/// </summary>
	private void InitTipsText()
	{
		ActiveTalentsTip = Language.Get(_ACTIVE_TALENTS_TIP_KEY, sheetName: _LOCALIZATION_SHEET);
		PassiveTalentsTip = Language.Get(_PASSIVE_TALENTS_TIP_KEY, sheetName: _LOCALIZATION_SHEET);
		MoveTip = Language.Get(_MOVE_TIP_KEY, sheetName: _LOCALIZATION_SHEET);
		ProtectFlagTip = Language.Get(_PROTECT_FLAG_TIP_KEY,  sheetName: _LOCALIZATION_SHEET);
		AttackTip = Language.Get(_ATTACK_TIP_KEY,  sheetName: _LOCALIZATION_SHEET);
		GetEnemyFlagTip = Language.Get(_GET_ENEMY_FLAG_TIP_KEY, sheetName: _LOCALIZATION_SHEET);
	}

	public void Configure(UnityClient.Heroes.Models.Hero hero)
	{
		this._hero = hero;
	}

	public void AddActiveTalentsTest()
	{
	}

	public void AddBuffsTest()
	{
	}

	/// <summary>
	/// Shared data (tips, icons, splash texture) is loaded before the type-specific step sets
	/// visibility. A value outside the two cases still loads the shared data but changes no
	/// visibility flag.
	/// </summary>
	public void PrepareSplash(SplashType splashType)
	{
		InitTipsText();
		PrepareData();
		switch(splashType)
		{
		case SplashType.FirstBattle:
			{
				PrepareFirstBattleSplash();
				break;
			}
		case SplashType.Talents:
			{
				PrepareTalentSplash();
				break;
			}
		}
	}

	/// <summary>
	/// Only toggles visibility; the texts and icons bound to the view are filled by PrepareSplash.
	/// </summary>
	public void ShowSplash()
	{
		SplashVisability = true;
	}

	public void HideSplash()
	{
		SplashVisability = false;
	}

	/// <summary>
	/// Empties both talent collections but leaves tip texts, icons and visibility flags as they
	/// are.
	/// </summary>
	public void DestroySplash()
	{
		ActiveTalents.Clear();
		BuffList.Clear();
	}

	/// <summary>
	/// Hides the splash and shows only the first tip group; the talent collections are not touched.
	/// </summary>
	private void PrepareFirstBattleSplash()
	{
		SplashVisability = false;
		FirstTipsVisability = true;
		SecondTipsVisability = false;
	}

	/// <summary>
	/// The talent lists are rebuilt before visibility is set.
	/// </summary>
	private void PrepareTalentSplash()
	{
		PrepareTalentsData();

		SplashVisability = false;
		FirstTipsVisability = false;
		SecondTipsVisability = true;
	}

	private void PrepareData()
	{
		// Needs NetworkManager.Instance to hold a user with a selected character, because the
		// chain down to PublicInfo is read directly.
		CheckForNetworkManager();

		int heroType = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId;
		ClassIcon = heroType.ToString();

		// The weapon texture is chosen by class id, the warrior texture by class name.
		AttackBtnIcon = TextureLoader.LoadWeaponTextureByHeroName(heroType);
		WarriorIcon = TextureLoader.LoadWarriorTextureByHeroName (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class.Name);
		SplashImages = TextureLoader.LoadTutorialSplashNew();
	}

	private void PrepareTalentsData()
	{
		// Clearing first keeps repeated talent splashes from adding duplicate entries.
		ClearTalentsData();
				
		TalentService talentService = Ioc.Resolve<TalentService>();
		// If the service resolves to null, both lists stay empty and NoActiveTalents keeps its
		// previous value.
		if(talentService != null)
		{
			Dictionary<int, UserAbility> talentsDic = talentService.GetEquippedTalentsForClass();
			
			foreach(KeyValuePair<int, UserAbility> keyValue in talentsDic)
			{
				UserAbility talent = keyValue.Value;
				Ability staticTalent = talentService.GetTalentEntity(talent);
				
				// Active talents become HudAbilityContext entries and all others become
				// BuffHudContext entries, so each equipped talent lands in exactly one list.
				if(staticTalent.IsActive)
				{
					HudAbilityContext hudAbility = HudAbilityContext.Create();
					BasicAbilitySettings abilitySettings = new BasicAbilitySettings();
					abilitySettings.DbEntity = staticTalent;
					// The controller gets a new Hero(1f, 1f), not _hero or the player's character.
					BasicAbilityController abilityController = BasicAbilityController.Create(talent, abilitySettings, new UnityClient.Heroes.Models.Hero(1f, 1f));
					
					hudAbility.Configure(abilityController);
					ActiveTalents.Add(hudAbility);
				}
				else
				{
					BuffHudContext buff = BuffHudContext.Create();
					
					BasicBuffSettings buffSettings = new BasicBuffSettings();
					// The buff settings are built here with apply chance 1, not negative and an
					// empty name; only the talent's AbilityId ties the buff to its talent.
					buffSettings.ApplyChance = 1f;
					buffSettings.IsNegative = false;
					buffSettings.Name = string.Empty;
					
					BasicBuffController controller = BasicBuffController.Create(buffSettings, new UnityClient.Heroes.Models.Hero(1f, 1f), talent.AbilityId.Value);
					
					buff.Configure(controller);
					BuffList.Add(buff);
				}
			}
			// True when no equipped talent is active, e.g. two passive talents give an empty
			// ActiveTalents and true.
			NoActiveTalents = ActiveTalents.Count <= 0;
		}
	}

	private void ClearTalentsData()
	{
		BuffList.Clear();
		ActiveTalents.Clear();
	}

	private void CheckForNetworkManager()
	{
		// Reads the singleton again on every PrepareData call instead of keeping the first
		// instance.
		_networkManager = NetworkManager.Instance;
	}
}
