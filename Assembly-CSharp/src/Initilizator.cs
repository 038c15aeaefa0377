/*
 * Creates, on first use, one shared instance that instantiates prefabs loaded from Resources.
 * Initialize spawns the NetworkManager and AdManager prefabs, and InitializeLoading spawns the
 * Loading prefab; each does its work at most once per instance, guarded by its own flag.
 */
using UnityEngine;

public class Initilizator
{
    private static Initilizator _instance;
    private bool _initialized;
    private bool _loadingInitialized;

    private Initilizator()
    {

    }


    public static Initilizator Instance
    {
        get
        {
            if (_instance == null)
            {
                // The constructor is private, so this getter is the only way to get an instance,
                // and both flags persist across callers.
                _instance = new Initilizator();
            }
            return _instance;
        }
    }

    public void Initialize()
    {
        if (_initialized)
        {
            return;
        }
        var networkManagerPrefab = Resources.Load("InitilizableObjects/NetworkManager");
        if (networkManagerPrefab == null)
        {
            Debug.LogError("Can not load NetworkManager From - InitilizableObjects/NetworkManager");
        }
        else
        {
            Object.Instantiate(networkManagerPrefab);
        }
        var adManagerPrefab = Resources.Load("InitilizableObjects/AdManager");
        if (adManagerPrefab == null)
        {
            Debug.LogError("Can not load AdManager From - InitilizableObjects/AdManager");
        }
        else
        {
            Object.Instantiate(adManagerPrefab);
        }
        // Set even when a prefab failed to load, so later calls never retry the missing prefab.
        _initialized = true;
    }
    
    public void InitializeLoading()
    {
        if (_loadingInitialized)
        {
            return;
        }

        Object.Instantiate(Resources.Load("InitilizableObjects/Loading"));
        // Set only after Instantiate returns, so a call that throws leaves the flag false and a
        // later call tries again.
        _loadingInitialized = true;
    }
}
