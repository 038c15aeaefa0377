/*
 * Mirrors a BasicAbilityController into bindable HUD properties and forwards clicks. Configure
 * attaches handlers for ability state, cooldown seconds and cooldown progress. It then copies the
 * current mana cost, cooldown flag and readiness so the view is correct before any event fires.
 * Dispose removes the same three handlers, so it pairs with Configure and needs a configured
 * controller. A click raises OnAbilityClick with the controller's ability unless Disabled is set.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Utils;
using UnityClient.AbilitySystem.ActiveTalents;
using UnityEngine;

public class HudAbilityContext : Context, IDisposable
{
    private BasicAbilityController _abilityController;

    /// <summary>
    /// Receives the controller's UserAbility on each click that passes the Disabled check; nothing
    /// is raised when no handler is attached.
    /// </summary>
    public event Action<UserAbility> OnAbilityClick;

    public static HudAbilityContext Create()
    {
        return new HudAbilityContext();
    }

    public void Configure(BasicAbilityController abilityController)
    {
        _abilityController = abilityController;
        _abilityController.OnAbilityStateChangedEvent += UpdateState;
        _abilityController.OnCooldownTimerChangedEvent += CooldownTimerChanged;
        _abilityController.OnCooldownTimerProgressChangedEvent += CooldownProgressChanged;
        Manacost = _abilityController.ManaCost;
        IsInCooldown = _abilityController.IsInCooldown;
        ReadyForUse = _abilityController.IsAbilityReadyToUse;
        SetAbiltyIcon();
    }

    /// <summary>
    /// Looks up the icon by ability id when one exists, then falls back to the controller's name if
    /// that lookup left Icon null.
    /// </summary>
    private void SetAbiltyIcon()
    {
        if (_abilityController.Ability.AbilityId.HasValue)
        {
            Icon = _abilityController.Ability.AbilityId.Value.GetIcon();
        }

        if (Icon == null)
        {
            Icon = _abilityController.Name.GetIcon();
        }
    }

    /// <summary>
    /// Returns -1 when the ability has no id.
    /// </summary>
    public int AbilityId
    {
        get
        {
            if (_abilityController.Ability.AbilityId.HasValue)
            {
                return _abilityController.Ability.AbilityId.Value;
            }

            return -1;
        }
    }

    /// <summary>
    /// Disabled is the only gate checked here; cooldown and readiness are left to the receiver of
    /// OnAbilityClick.
    /// </summary>
    public void ClickOnAbility()
    {
        if (Disabled)
        {
            return;
        }

        SimpleLogger.Logger.Log<HudAbilityContext>("ClickOnAbility -> AbilityName = " + _abilityController.Name);
        if (OnAbilityClick != null)
        {
            OnAbilityClick(_abilityController.Ability);
        }
    }

    /// <summary>
    /// The state argument is only logged; both flags are re-read from the controller so they stay
    /// consistent with it.
    /// </summary>
    private void UpdateState(AbilityState state)
    {
        SimpleLogger.Logger.Log<HudAbilityContext>("UpdateState -> Current state = " + state);
        IsInCooldown = _abilityController.IsInCooldown;
        ReadyForUse = _abilityController.IsAbilityReadyToUse;
    }

    private void CooldownTimerChanged(float value)
    {
        // Rounds up so the display never shows zero while time remains, e.g. 2.1 s shows 3 and 0.4
        // s shows 1; only exactly 0 shows 0.
        CooldownLeft = Mathf.CeilToInt(value);
    }

    private void CooldownProgressChanged(float value)
    {
        CooldownProgress = value;
    }

    /// <summary>
    /// Throws on a null field if Configure never ran, because the controller is dereferenced
    /// without a check.
    /// </summary>
    public void Dispose()
    {
        _abilityController.OnAbilityStateChangedEvent -= UpdateState;
        _abilityController.OnCooldownTimerChangedEvent -= CooldownTimerChanged;
        _abilityController.OnCooldownTimerProgressChangedEvent -= CooldownProgressChanged;
    }
    private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();

    public Property<Sprite> IconProperty
    {
        get
        {
            return _privateIconProperty;
        }
    }

    public Sprite Icon
    {
        get
        {
            return IconProperty.GetValue();
        }
        set
        {
            IconProperty.SetValue(value, force: false);
        }
    }

    /// <summary>
    /// Holds whole seconds from CeilToInt even though the property type is float.
    /// </summary>
    private readonly Property<float> _privateCooldownLeftProperty = new Property<float>();

    public Property<float> CooldownLeftProperty
    {
        get
        {
            return _privateCooldownLeftProperty;
        }
    }

    public float CooldownLeft
    {
        get
        {
            return CooldownLeftProperty.GetValue();
        }
        set
        {
            CooldownLeftProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<float> _privateCooldownProgressProperty = new Property<float>();

    public Property<float> CooldownProgressProperty
    {
        get
        {
            return _privateCooldownProgressProperty;
        }
    }

    public float CooldownProgress
    {
        get
        {
            return CooldownProgressProperty.GetValue();
        }
        set
        {
            CooldownProgressProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<bool> _privateIsInCooldownProperty = new Property<bool>();

    public Property<bool> IsInCooldownProperty
    {
        get
        {
            return _privateIsInCooldownProperty;
        }
    }

    public bool IsInCooldown
    {
        get
        {
            return IsInCooldownProperty.GetValue();
        }
        set
        {
            IsInCooldownProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<bool> _privateDisabledProperty = new Property<bool>();

    public Property<bool> DisabledProperty
    {
        get
        {
            return _privateDisabledProperty;
        }
    }

    public bool Disabled
    {
        get
        {
            return DisabledProperty.GetValue();
        }
        set
        {
            DisabledProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<bool> _privateNoManaProperty = new Property<bool>();

    public Property<bool> NoManaProperty
    {
        get
        {
            return _privateNoManaProperty;
        }
    }

    public bool NoMana
    {
        get
        {
            return NoManaProperty.GetValue();
        }
        set
        {
            NoManaProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<int> _privateManacostProperty = new Property<int>();

    public Property<int> ManacostProperty
    {
        get
        {
            return _privateManacostProperty;
        }
    }

    public int Manacost
    {
        get
        {
            return ManacostProperty.GetValue();
        }
        set
        {
            ManacostProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<bool> _privateReadyForUseProperty = new Property<bool>();

    public Property<bool> ReadyForUseProperty
    {
        get
        {
            return _privateReadyForUseProperty;
        }
    }

    public bool ReadyForUse
    {
        get
        {
            return ReadyForUseProperty.GetValue();
        }
        set
        {
            ReadyForUseProperty.SetValue(value, force: false);
        }
    }
}
