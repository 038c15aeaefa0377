/*
 * Keeps shared client state (network manager, current hero, match results, device token) in one
 * lazily created instance that callers reach through Instance.
 */
using QuaneRel;
using UnityClient.Heroes;

namespace UnityClient
{
  public class EntitiesRepository
  {
    private static EntitiesRepository _instance;

    public EntitiesRepository()
    {
    }

    internal INetworkManager NetworkManager
    {
      get;
      set;
    }

    public void Initialize(INetworkManager networkManager)
    {
      this.NetworkManager = networkManager;
    }

    public static EntitiesRepository Instance
    {
      get
      {
        // Created on first access; the public constructor still allows separate instances that
        // don't share this state.
        if (_instance == null)
        {
          _instance = new EntitiesRepository();
        }
        return _instance;
      }
    }

    public MatchResults MatchResults
    {
      get;
      set;
    }

    public IdleHero CurrentHero
    {
      get;
      set;
    }

    public string DeviceToken
    {
      get;
      set;
    }

    /// <summary>
    /// Resets only hero and match results; DeviceToken and NetworkManager keep their values.
    /// </summary>
    public void Clear()
    {
      CurrentHero = null;
      MatchResults = null;
    }
  }
}
