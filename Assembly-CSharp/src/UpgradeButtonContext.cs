/*
 * Bindable context for an upgrade button. Visible lives in a variable context that starts true,
 * and SetArmor keeps the given Armor in a private field.
 */
using EZData;
using QuaneRel.Client;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient;
using UnityClient.Store.Armors;
using UnityEngine;

public class UpgradeButtonContext : Context
{
    public readonly VariableContext<bool> VisibleEzVariableContext =
        new VariableContext<bool>(true);

    private Armor _armor;

    public UpgradeButtonContext()
    {
    }

    public bool Visible
    {
        get { return VisibleEzVariableContext.Value; }
        set { VisibleEzVariableContext.Value = value; }
    }

    public void SetArmor(Armor armor)
    {
        _armor = armor;
    }

    public void Upgrade()
    {
    }
}
