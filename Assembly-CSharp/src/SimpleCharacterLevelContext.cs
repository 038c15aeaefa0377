/*
 * Character level context that passes its network manager and tier purchaser unchanged to the base
 * class; its Initialize override runs no code.
 */
using UnityClient;
using QuaneRel.UI.Menu.Heroes.Advancement;

public class SimpleCharacterLevelContext : CharacterClassLevelContext
{

  public SimpleCharacterLevelContext(INetworkManager networkManager, TierPurchaser tierPurchaser) : base (networkManager, tierPurchaser)
  {
  }

  public override void Initialize()
  {

  }
}
