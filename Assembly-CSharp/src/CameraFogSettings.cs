/*
 * Overrides the global fog flag for this camera's render only, saving it before and restoring it
 * after so other cameras keep the scene setting.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFogSettings : MonoBehaviour
{
    private bool previousFogState;

    [SerializeField]
    private bool enableFog = true;

    private void OnPreRender()
    {
        // The value is saved anew each frame, so the restore puts back whatever the scene had just
        // before.
        previousFogState = RenderSettings.fog;
        RenderSettings.fog = enableFog;
    }

    private void OnPostRender()
    {
        RenderSettings.fog = previousFogState;
    }
}
