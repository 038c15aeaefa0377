/*
 * Holds the battle scene's object pools and exposes them through a static Instance for as long as
 * this object lives; Awake registers it and then starts the battle.
 */
using QuaneRel.Abilities;
using QuaneRel.Pools;
using UnityClient.AbilitySystem;
using UnityEngine;

public class BattleContainer : MonoBehaviour
{
    public static BattleContainer Instance;

    /// <summary>
    /// Pools are assigned in the scene and reached by other code through Instance.
    /// </summary>
    public LootPool LootPool;
    public ThrowablePool ThrowablePool;
    public BuffParticlesPool BuffParticlesPool;
    public HitParticlesPool HitParticlesPool;
    public Transform LootPickupPool;

    void Awake()
    {
        // Instance is set before StartBattle, so anything reached from that call can already find
        // this object.
        Instance = this;
        MainEntryPoint.Instance.StartBattle();
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
