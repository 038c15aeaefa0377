/*
 * Groups five bindable stat displays (attack, armor, speed, stamina and hit points), each held by
 * an injected SpecContext. SetData takes four stock snapshots and hands each stat's current, next,
 * minimum and maximum values to the matching child, together with one delta modifier that all five
 * share.
 */
using UnityEngine;
using EZData;
using Ninject;
using QuaneRel.Common.GameBalance;

public class StockContext : Context
{
    /// <summary>
    /// Each VariableContext starts as null and is filled by injection, so SetData can only work
    /// once all five children are injected.
    /// </summary>
    public readonly VariableContext<SpecContext> AttackSpecContextEzVariableContext = new VariableContext<SpecContext>(null);
    [Inject] public SpecContext AttackSpecContext { get { return AttackSpecContextEzVariableContext.Value; } set { AttackSpecContextEzVariableContext.Value = value; } }

    public readonly VariableContext<SpecContext> ArmorSpecContextEzVariableContext = new VariableContext<SpecContext>(null);
    [Inject]
    public SpecContext ArmorSpecContext { get { return ArmorSpecContextEzVariableContext.Value; } set { ArmorSpecContextEzVariableContext.Value = value; } }

    public readonly VariableContext<SpecContext> SpeedSpecContextEzVariableContext = new VariableContext<SpecContext>(null);
    [Inject]
    public SpecContext SpeedSpecContext { get { return SpeedSpecContextEzVariableContext.Value; } set { SpeedSpecContextEzVariableContext.Value = value; } }

    public readonly VariableContext<SpecContext> StaminaSpecContextEzVariableContext = new VariableContext<SpecContext>(null);
    [Inject]
    public SpecContext StaminaSpecContext { get { return StaminaSpecContextEzVariableContext.Value; } set { StaminaSpecContextEzVariableContext.Value = value; } }

    public readonly VariableContext<SpecContext> HitPointsSpecContextEzVariableContext = new VariableContext<SpecContext>(null);
    [Inject]
    public SpecContext HitPointsSpecContext { get { return HitPointsSpecContextEzVariableContext.Value; } set { HitPointsSpecContextEzVariableContext.Value = value; } }

    public StockContext()
    {
        
    }

    /// <summary>
    /// Every snapshot must be non-null, because the code reads fields from each one directly. The
    /// same deltaModifier goes to all five stats.
    /// </summary>
    public void SetData(StockV currentStock, StockV nextStock, StockV minStock, StockV maxStock, float deltaModifier)
    {
        AttackSpecContext.SetData(currentStock.Attack, nextStock.Attack, minStock.Attack, maxStock.Attack, deltaModifier);
        ArmorSpecContext.SetData(currentStock.Armor, nextStock.Armor, minStock.Armor, maxStock.Armor, deltaModifier);
        SpeedSpecContext.SetData(currentStock.Speed, nextStock.Speed, minStock.Speed, maxStock.Speed, deltaModifier);
        StaminaSpecContext.SetData(currentStock.Stamina, nextStock.Stamina, minStock.Stamina, maxStock.Stamina, deltaModifier);
        HitPointsSpecContext.SetData(currentStock.HitPoints, nextStock.HitPoints, minStock.HitPoints, maxStock.HitPoints, deltaModifier);
    }
}
