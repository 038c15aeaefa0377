/*
 * Marks a box-shaped area with a surface type and registers it in a static list that
 * SurfaceHandler searches by position.
 */
using System.Collections.Generic;
using UnityClient.AudioSystem;
using UnityEngine;
using Surf = UnityClient.AudioSystem.Surface;
using Random = System.Random;

[RequireComponent(typeof(BoxCollider))]
public class Surface : MonoBehaviour {

    public static List<Surface> surfaces = new List<Surface>();
    public Surf.SurfaceType surfaceType;

    private Bounds _bounds;

    private void OnEnable()
    {
        var boxCollider = gameObject.GetComponent<BoxCollider>();
        // The bounds are read once on enable and the collider is then switched off, so the area
        // stays fixed even if the object moves, and the collider takes no part in physics.
        _bounds  = boxCollider.bounds;
        boxCollider.enabled = false;
        surfaces.Add(this);
    }

    private void OnDisable()
    {
        // Disabling a surface removes only this entry from the shared list.
        surfaces.Remove(this);
    }

    private void OnDestroy()
    {
        surfaces.Remove(this);
    }

    public static void Dispose()
    {
        // Empties the shared list for every surface at once.
        surfaces.Clear();
    }

    public bool CheckPosition(Vector3 pos)
    {
        return _bounds.Contains(pos);
    }
}
