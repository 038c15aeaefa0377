/*
 * Binds the selected hero's class name, level and XP progress for the heroes menu. The constructor
 * subscribes to successful tier purchases, Initialize subscribes to hero selection on the injected
 * HeroGrid, and Dispose removes both handlers. Both events funnel into ReloadValues, which
 * recomputes every bound value from the hero's character data and the client balance tables.
 * Initialize must run after injection because HeroGrid is property-injected.
 */
using System;
using Assets.Scripts.Contexts;
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.UI.Menu.Heroes.Advancement;
using Ninject;
using Ninject.Activation;
using UnityClient;
using UnityClient.Heroes;

public class CharacterClassLevelContext : EZData.Context, IInitializable, IDisposable
{
    readonly Property<string> _privateClassNameProperty = new Property<string>();
    readonly Property<int> _privateClassLevelProperty = new Property<int>();
    readonly Property<float> _privateProgressLevelProperty = new Property<float>();
    readonly Property<float> _privateClassAlphaProperty = new Property<float>();
    readonly Property<int> _privateRequiredLevelProperty = new Property<int>();
    readonly Property<Boolean> _privateIsMaxLevelProperty = new Property<Boolean>();

    /// <summary>
    /// Class id of the hero last loaded by ReloadValues.
    /// </summary>
    public int ClassId;
    private readonly INetworkManager _networkManager;
    private readonly TierPurchaser _tierPurchaser;

    [Inject]
    public HeroesGridContext HeroGrid { get; set; }

    public CharacterClassLevelContext(INetworkManager networkManager, TierPurchaser tierPurchaser)
    {
        _networkManager = networkManager;
        _tierPurchaser = tierPurchaser;
        // Subscribed at construction, before HeroGrid is injected. The handler reads HeroGrid, so
        // injection must be complete before any purchase succeeds.
        _tierPurchaser.OnTierPurchaseSuccessfull += OnTierPurchaseSuccessfull;
    }

    private void OnTierPurchaseSuccessfull(int tierNr, CharacterClass characterClass)
    {
        // Reloads the character first so the recomputed level and XP reflect the purchased tier.
        HeroGrid.CurrentHero.ReloadCharacter();
        ReloadValues(HeroGrid.CurrentHero);
    }

    public virtual void Initialize() 
    {
        HeroGrid.OnAnyHeroSelected += ReloadValues;
    }

    private void ReloadValues(IdleHero hero)
    {
        ClassId = hero.Character.PublicInfo.Class.Id;
        ClassName = hero.Character.PublicInfo.Class.Name.ToLower();
        // Cleared on every reload so a previous hero's locked state never carries over; only the
        // final XP branch can set it again.
        ProgressLocked = false;

        // A locked hero shows level 1 with an empty bar, whatever its stored data says.
        if (hero.Unlocked == false)
        {
            ClassLevel = 1;
            ProgressLevel = 0;
            IsMaxLevel = false;
            return;
        }

        ClassLevel = hero.Character.PublicInfo.Level;
        // Reaching or passing the balance's max level fills the bar to 100 and skips the XP span
        // calculation.
        IsMaxLevel = ClassLevel >= _networkManager.Client.Balance.SharedCharacter.MaxCharacterLevel;
        if (IsMaxLevel)
        {
            ProgressLevel = 100;
            return;
        }
        var minClassXpForCurrentLevel = _networkManager.Client.Balance.Player.Class(hero.Character.PublicInfo.Class).GetMinXPForLevel(ClassLevel);
        // The upper bound is the last XP value still inside the current level, one below the next
        // level's threshold.
        var minClassXpForCurrentLevelPlusOne =  _networkManager.Client.Balance.Player.Class(hero.Character.PublicInfo.Class).GetMinXPForLevel(ClassLevel + 1) - 1;

        float delta = minClassXpForCurrentLevelPlusOne - minClassXpForCurrentLevel;
        float deltaUser = hero.Character.PublicInfo.XP - minClassXpForCurrentLevel;

        // Percentage within the level. Example: thresholds of 100 for this level and 200 for the
        // next give an upper bound of 199 and a span of 99; with 150 XP the progress is 50 / 99 *
        // 100, about 50.5.
        ProgressLevel = deltaUser / delta * 100;

        // True only when XP sits exactly on the level's last value (199 in the example above) and
        // the hero is below max level.
        ProgressLocked = hero.Character.PublicInfo.XP == minClassXpForCurrentLevelPlusOne
          && hero.Character.PublicInfo.Level < _networkManager.Client.Balance.SharedCharacter.MaxCharacterLevel;


        SimpleLogger.Logger.Log("Character xp = " + hero.Character.PublicInfo.XP);
        SimpleLogger.Logger.Log("Character level = " + hero.Character.PublicInfo.Level);
        SimpleLogger.Logger.Log("Progress level = " + ProgressLevel);
        SimpleLogger.Logger.Log("User xp = " + _networkManager.Client.User.DbEntity.XP);
    }

    public Property<String> ClassNameProperty
    {
        get { return _privateClassNameProperty; }
    }

    public String ClassName
    {
        get { return ClassNameProperty.GetValue(); }
        set { ClassNameProperty.SetValue(value); }
    }

    public Property<int> ClassLevelProperty
    {
        get { return _privateClassLevelProperty; }
    }

    public int ClassLevel
    {
        get { return ClassLevelProperty.GetValue(); }
        set { ClassLevelProperty.SetValue(value); }
    }

    public Property<float> ProgressLevelProperty
    {
        get { return _privateProgressLevelProperty; }
    }

    public float ProgressLevel
    {
        get { return ProgressLevelProperty.GetValue(); }
        set { ProgressLevelProperty.SetValue(value); }
    }

    public Property<float> ClassAlphaProperty
    {
        get { return _privateClassAlphaProperty; }
    }

    public bool ProgressLocked
    {
        get { return ClassAlphaProperty.GetValue() >= 1f; }
        // Stored as an alpha for binding: locked maps to 0.5, unlocked to 1.
        set { ClassAlphaProperty.SetValue(value ? 0.5f : 1f); }
    }

    public Property<int> RequiredLevelProperty
    {
        get { return _privateRequiredLevelProperty; }
    }

    public int RequiredLevel
    {
        get { return RequiredLevelProperty.GetValue(); }
        set { RequiredLevelProperty.SetValue(value); }
    }

    public Property<bool> IsMaxLevelProperty
    {
        get { return _privateIsMaxLevelProperty; }
    }

    public bool IsMaxLevel
    {
        get { return IsMaxLevelProperty.GetValue(); }
        set { IsMaxLevelProperty.SetValue(value); }
    }


    public void Dispose()
    {
        // Removes the subscriptions added in Initialize and in the constructor.
        HeroGrid.OnAnyHeroSelected -= ReloadValues;
        _tierPurchaser.OnTierPurchaseSuccessfull -= OnTierPurchaseSuccessfull;
    }
}
