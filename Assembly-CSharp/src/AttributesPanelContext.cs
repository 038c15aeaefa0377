/*
 * Groups three attribute contexts for attack, armor and speed, each exposed through a
 * VariableContext so bindings follow whichever AttributeContext is currently assigned. None of
 * them is created here, so whoever builds the panel must assign all three before they are read.
 */
using EZData;
using QuaneRel.Common.GameBalance;

public class AttributesPanelContext : Context
{
	#region Attribytes

	public readonly VariableContext<AttributeContext> AttackAttributeEzVariableContext = new VariableContext<AttributeContext>();

	public AttributeContext AttackAttribute
	{
		get { return AttackAttributeEzVariableContext.Value; }
		set { AttackAttributeEzVariableContext.Value = value; }
	}


	public readonly VariableContext<AttributeContext> ArmorAttributeEzVariableContext = new VariableContext<AttributeContext>();

	public AttributeContext ArmorAttribute
	{
		get { return ArmorAttributeEzVariableContext.Value; }
		set { ArmorAttributeEzVariableContext.Value = value; }
	}


	public readonly VariableContext<AttributeContext> SpeedAttributeEzVariableContext = new VariableContext<AttributeContext>();

	public AttributeContext SpeedAttribute
	{
		get { return SpeedAttributeEzVariableContext.Value; }
		set { SpeedAttributeEzVariableContext.Value = value; }
	}
	
	#endregion

	public AttributesPanelContext()
	{
		
	}

	#region Public Methods

	public void SetStocks(StockV currentStock, StockV deltaStock)
	{
	}

	#endregion
}
