using QuaneRel.InGame.Lootable;
using UnityClient.PoolManager;
using UnityEngine;

/// <summary>
/// Loot pickup on the map, pooled by LootPool. Index is the server's object index; a hidden pickup
/// stays in the pool but is not shown.
/// </summary>
public class Loot : MonoBehaviour, IPoolable
{
    public LootableObjectType Type;

    private Transform _initialParent;

    public int Index { get; set; }

    public Vector3 Position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    public bool Visible
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    /// <summary>
    /// The pickup goes back under this parent when it is released.
    /// </summary>
    public void SetInitialParent(Transform parent)
    {
        _initialParent = parent;
        transform.parent = parent;
    }

    public void HandleGet()
    {
        Visible = true;
    }

    public void HandleRelease()
    {
        if (_initialParent != null)
        {
            transform.parent = _initialParent;
        }
        Visible = false;
    }
}
