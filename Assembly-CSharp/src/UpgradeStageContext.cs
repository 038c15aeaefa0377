/*
 * Bindable context for an upgrade stage that exposes one Color, Active, through ActiveProperty.
 */
using EZData;
using QuaneRel.Db.Model.Entities;
using UnityEngine;

public class UpgradeStageContext : Context
{
    private readonly Property<Color> _privateActiveProperty = new Property<Color>();

    public UpgradeStageContext()
    {
    }

    public Property<Color> ActiveProperty
    {
        get { return _privateActiveProperty; }
    }

    public Color Active
    {
        get { return ActiveProperty.GetValue(); }
        set { ActiveProperty.SetValue(value); }
    }
}
