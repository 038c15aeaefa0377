using System.Collections.Generic;
using UnityClient.AudioSystem;
using UnityEngine;
using Surf = UnityClient.AudioSystem.Surface;
using Random = System.Random;

/// <summary>
/// Axis-aligned area marking a footstep surface type; the BoxCollider only supplies its bounds.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class Surface : MonoBehaviour {

    public static List<Surface> surfaces = new List<Surface>();
    public Surf.SurfaceType surfaceType;

    private Bounds _bounds;

    private void OnEnable()
    {
        var boxCollider = gameObject.GetComponent<BoxCollider>();
        // Bounds are captured once, before the collider is disabled, so moving the object later
        // does not move the area.
        _bounds  = boxCollider.bounds;
        boxCollider.enabled = false;
        surfaces.Add(this);
    }

    private void OnDisable()
    {
        // Disabling any one surface clears the whole shared list, not just this entry.
        if (surfaces.Count > 0)
        {
            surfaces.Clear();
        }
    }

    private void OnDestroy()
    {
        surfaces.Clear();
    }

    public static void Dispose()
    {
        surfaces.Clear();
    }

    public bool CheckPosition(Vector3 pos)
    {
        return _bounds.Contains(pos);
    }
}
