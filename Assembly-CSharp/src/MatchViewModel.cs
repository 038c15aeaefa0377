/*
 * Declares only fields and no methods. The public fields are serialized by Unity so a scene can
 * wire in the UI data context, two joystick variants, the loot, throwable and particle pools, and
 * the parents for stat tables and warning indicators. The private fields are slots for the network
 * manager, match manager, Ninject kernel and match context.
 */
using QuaneRel.Abilities;
using QuaneRel.Pools;
using QuaneRel.Utils;
using UnityClient;
using UnityClient.AbilitySystem;
using UnityClient.GameMatch;
using UnityEngine;

public class MatchViewModel : MonoBehaviour
{
    #region public properties

    public NguiDataContext Context;
    public NGUIJoystick Joystick;
    public NGUIJoystickAlternative AlternativeJoystick;
    public LootPool LootPool;
    public ThrowablePool ThrowablePool;
    public BuffParticlesPool BuffParticlesPool;
    public HitParticlesPool HitParticlesPool;
    public Transform StatTablesParent;
    public RectTransform WarningIndicators;

    #endregion
    #region private parameters

    private INetworkManager _networkManager; 
    private MatchManager _matchManager; 
    private Ninject.IKernel _kernel;
    private MatchContext _matchContext;

    #endregion
 }
