/*
 * Presents one buff controller in the HUD. Configure stores the controller and copies its
 * permanence flag. It also creates a fresh description child context, attaches event handlers and
 * picks an icon. When the controller fires activation, the child is initialised with the
 * buff/debuff flag and text and starts its show-and-hide animation. Deactivation only detaches the
 * handlers. Duration progress is attached only for non-permanent buffs and is inverted into
 * Progress.
 */
using System;
using EZData;
using QuaneRel.Utils;
using UnityClient.AbilitySystem.Buffs;
using UnityEngine;

public class BuffHudContext : Context
{
    private IBasicBuffController _basicBuffController;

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

    private readonly Property<float> _privateProgressProperty = new Property<float>();

    public Property<float> ProgressProperty
    {
        get
        {
            return _privateProgressProperty;
        }
    }

    public float Progress
    {
        get
        {
            return ProgressProperty.GetValue();
        }
        set
        {
            ProgressProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<string> _privateDescriptionProperty = new Property<string>();

    public Property<string> DescriptionProperty
    {
        get
        {
            return _privateDescriptionProperty;
        }
    }

    public string Description
    {
        get
        {
            return DescriptionProperty.GetValue();
        }
        set
        {
            DescriptionProperty.SetValue(value, force: false);
        }
    }

    /// <summary>
    /// Holds the description child context so views can bind to it; it stays null until Configure
    /// assigns a new one.
    /// </summary>
    public readonly VariableContext<BuffDescriptionHudContext> BuffDescriptionContextEzVariableContext = new VariableContext<BuffDescriptionHudContext>(null);

    private readonly Property<bool> _privatePermamentProperty = new Property<bool>();

    public Property<bool> PermamentProperty
    {
        get
        {
            return _privatePermamentProperty;
        }
    }

    public bool Permament
    {
        get
        {
            return PermamentProperty.GetValue();
        }
        set
        {
            PermamentProperty.SetValue(value, force: false);
        }
    }

    public BuffHudContext()
    {
    }

    public IBasicBuffController BuffController
    {
        get
        {
            return _basicBuffController;
        }
    }

    public static BuffHudContext Create()
    {
        return new BuffHudContext();
    }


    /// <summary>
    /// Configure must run before any other member that touches the controller, since those use
    /// _basicBuffController without a null check.
    /// </summary>
    public void Configure(IBasicBuffController basicBuffController)
    {
        _basicBuffController = basicBuffController;
        Permament = basicBuffController.IsPermanently;
        Description = string.Empty;
        BuffDescriptionContext = BuffDescriptionHudContext.Create();
        Subscribe();
        SetBuffIcon();
    }

    private void Subscribe()
    {
        _basicBuffController.Buff_OnActivate += Activate;
        _basicBuffController.Buff_OnDeactivate += Deactivate;

        // Permanent buffs get no progress handler. Unsubscribe repeats the same IsPermanently
        // test, so it removes exactly what was added as long as that flag has not changed in
        // between.
        if (!_basicBuffController.IsPermanently)
        {
            _basicBuffController.Buff_OnDurationProgressChanged += Buff_OnDurationProgressValueChanged;
        }
    }


    private void Unsubscribe()
    {
        _basicBuffController.Buff_OnActivate -= Activate;
        _basicBuffController.Buff_OnDeactivate -= Deactivate;

        if (!_basicBuffController.IsPermanently)
        {
            _basicBuffController.Buff_OnDurationProgressChanged -= Buff_OnDurationProgressValueChanged;
        }
    }

    public void ShowDescription()
    {
        BuffDescriptionContext.Show();
    }

    public BuffDescriptionHudContext BuffDescriptionContext
    {
        get
        {
            return BuffDescriptionContextEzVariableContext.Value;
        }
        set
        {
            BuffDescriptionContextEzVariableContext.Value = value;
        }
    }

    private void Activate()
    {
        // Init must come before Show so the child knows which transform to slide; the transforms
        // on the child have to be bound by then.
        BuffDescriptionContext.Init(BuffController.IsBuff, BuffController.Description);
        ShowDescription();
    }

    /// <summary>
    /// Only detaches handlers; the description panel keeps following its own timer and hides
    /// itself.
    /// </summary>
    public void Deactivate()
    {
        Unsubscribe();
    }

    private void Buff_OnDurationChangedValue(float value)
    {
    }

    private void Buff_OnDurationProgressValueChanged(float value)
    {
        // Inverts the controller's value, e.g. 0.25 becomes a Progress of 0.75.
        Progress = 1.0f - value;
    }


    /// <summary>
    /// The source ability's icon is tried first when its id is positive; the buff's shared-settings
    /// name is the fallback when no ability icon was found.
    /// </summary>
    private void SetBuffIcon()
    {
        var name = _basicBuffController.SharedSettings.Name;

        if (_basicBuffController.SourceAbilityId > 0)
        {
            Icon = _basicBuffController.SourceAbilityId.GetIcon();
        }

        if (Icon == null)
        {
            Icon = name.GetIcon();
        }
    }
}
