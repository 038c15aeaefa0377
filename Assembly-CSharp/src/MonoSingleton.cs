/*
 * Keeps one live instance per subclass type: the first object to wake becomes Instance, and any
 * later one destroys its own GameObject and skips every lifecycle hook. Subclasses extend behavior
 * through the On* hooks, and Instance is cleared when the kept object is destroyed.
 */
using UnityEngine;

public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>{
    public static T Instance { get; private set; }
    public static bool Exist { get { return Instance != null; } }
    private bool _destroying;

    protected virtual bool DoNotDestroy { get { return true; } }

    protected void Awake()
    {
        if (Instance != null){
            _destroying = true;
            Destroy(gameObject);
            return;
        }

        Instance = (T)this;

        // By default the kept object survives scene loads; a subclass returns false from
        // DoNotDestroy to stay bound to its scene.
        if (DoNotDestroy)
            DontDestroyOnLoad(gameObject);

        OnAwake();
    }

    protected void Start()
    {
        if (_destroying)
            return;

        OnStart();
    }

    protected void OnEnable()
    {
        if (_destroying)
            return;

        OnEnabling();
    }

    protected void OnDisable()
    {
        if (_destroying)
            return;

        OnDisabling();
    }

    protected void OnDestroy()
    {
        if (_destroying)
            return;

        OnDestroying();

        Instance = null;
    }

    protected virtual void OnAwake(){ }
    protected virtual void OnStart() { }
    protected virtual void OnEnabling() { }
    protected virtual void OnDisabling() { }
    protected virtual void OnDestroying() { }
}
