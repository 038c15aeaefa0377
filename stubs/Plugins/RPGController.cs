// Stand-in for the third-party RPG camera/controller asset (RPGController, RPGMotor, RPGClipPlane): components switched on and off,
// and the clip plane check that finds the nearest obstacle between the camera's pivot and its wanted position.
using UnityEngine;

public class RPGController : MonoBehaviour
{
}

public class RPGMotor : MonoBehaviour
{
}

public class RPGClipPlane
{
    private Vector3 _cameraPosition;
    private Vector3 _pivotPosition;

    public RPGClipPlane Configure(Vector3 cameraPosition, Vector3 pivotPosition)
    {
        _cameraPosition = cameraPosition;
        _pivotPosition = pivotPosition;
        return this;
    }

    /// <summary>
    /// Distance from the pivot to the nearest collider on the way to the camera, or -1 when the view is clear.
    /// </summary>
    public float CheckViewFrustum()
    {
        // the player the camera looks at does not block its view
        var layerMask = Physics.DefaultRaycastLayers & ~(1 << LayerMask.NameToLayer("Player"));
        var toCamera = _cameraPosition - _pivotPosition;
        RaycastHit hit;
        if (Physics.Raycast(_pivotPosition, toCamera, out hit, toCamera.magnitude, layerMask))
        {
            return hit.distance;
        }
        return -1;
    }
}
