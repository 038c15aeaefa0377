/*
 * Orbits the menu camera by easing the rotation of its parent pivot each frame, either toward the
 * pivot's starting angles or, in settings mode, toward angles from ObserveCamera events. Awake
 * lines up the pivot's yaw with the camera and Start records the resting pose. Update waits until
 * ObserveCamera exists to subscribe. After that, events switch enabling, field of view, vertical
 * angle and settings mode, and settings mode also moves the camera and toggles blur.
 */
using QuaneRel.UI.Menu.Heroes;

using UnityEngine;

public class MenuCamera : MonoBehaviour
{
    public static MenuCamera Instance;

    private const int MENU_FoV = 40;
    private const int SETTINGS_FoV = 60;

    private float cameraSpeed = .12f;
    private float dragSpeed = .12f;
    public float maxCameraSpeed = 200f;
    private float smoothTime = .6f;

    public Vector3 combatPoint = new Vector3(0, 0.06f, -1.4f);
    public Vector3 combatParentPoint = new Vector3(0, .7f, 0);

    private Transform main;
    private Transform parentTransform;
    private Camera mainCamera;

    private Vector3 startPoint;
    private Vector3 startEulerAngles;
    private Vector3 startParentPoint;
    private Vector3 parentEulerAngels;

    private BlurEffect _blur;
    private bool _blurEnabled = false;
    public bool Enabled { get; set; }
    public bool Blur
    {
        set
        {
            _blurEnabled = value;
            _blur.enabled = value;
        }
    }

    void Awake()
    {
        Instance = this;
        main = transform;
        parentTransform = main.parent;
        main.parent = null;
        // With the camera detached, turning the pivot to the camera's world yaw leaves the camera
        // where it is. Reparenting then keeps the camera's world pose under the turned pivot.
        parentTransform.eulerAngles = new Vector3(parentTransform.eulerAngles.x, main.eulerAngles.y, parentTransform.eulerAngles.z);
        cameraAngle = LightMathScript.Force360(parentTransform.eulerAngles.y);

        main.parent = parentTransform;
        Enabled = true;

        mainCamera = Camera.main;
        // This only sets the target; the camera's real field of view is applied in Initialize and
        // eased in MoveCameraTo.
        FoV = MENU_FoV;
    }

    void Start()
    {
        startPoint = main.localPosition;
        startEulerAngles = main.localEulerAngles;
        startParentPoint = parentTransform.position;
        parentEulerAngels = parentTransform.eulerAngles;

        // Scales inversely with screen width, so at 1920 px wide this gives 0.12 * 1000 / 1920 =
        // 0.0625.
        dragSpeed = cameraSpeed * 1000 / Screen.width;

        // The Blur setter writes this component's enabled flag.
        _blur = transform.GetComponent<BlurEffect>();
        if (_blur == null)
        {
            Debug.LogError("MenuCamera Start: Blur is NULL");
        }

    }

    void Update()
    {
        if (Enabled)
        {
            // Initialize is retried every frame until ObserveCamera.singleton exists, and the
            // frame it succeeds still returns without moving the camera.
            if (!inited)
            {
                Initialize();
                return;
            }

            if (settings)
            {
                SettingsCamera();
            }
            else
            {
                RegularCamera();
            }
        }
    }

    private void Initialize()
    {
        if (ObserveCamera.singleton != null)
        {
            ObserveCamera.singleton.OnOrbitCameraStateChange += (bool state) =>
            {
                Enabled = state;
            };

            ObserveCamera.singleton.OnUpdateWindow += (bool heroesScreen) =>
            {
                // The heroes window uses 60 degrees and every other window uses 40.
                FoV = heroesScreen ? SETTINGS_FoV : MENU_FoV;
            };

            ObserveCamera.singleton.OnVerticalAngle += VerticalAngle;
            ObserveCamera.singleton.OnSettings += Settings;

            inited = true;

            mainCamera.fieldOfView = FoV;
        }
    }

    public float FoV
    {
        get
        {
            return fov;
        }
        set
        {
            fov = value;
        }
    }

    /// <summary>
    /// Entering settings points the pivot at yaw 0 and the given pitch, moves to the combat points
    /// and turns blur off. Leaving restores the poses recorded in Start and turns blur back on.
    /// </summary>
    private void Settings(bool settings, float angle)
    {
        this.settings = settings;

        if (settings)
        {
            cameraAngle = 0f;
            cameraAngleVertical = angle;

            parentTransform.position = combatParentPoint;
            FoV = SETTINGS_FoV;

            main.localPosition = combatPoint;
            main.localEulerAngles = Vector3.zero;

            Blur = false;
        }
        else
        {
            cameraAngleVertical = 0f;
            FoV = MENU_FoV;

            parentTransform.position = startParentPoint;
            main.localPosition = startPoint;
            main.localEulerAngles = startEulerAngles;

            Blur = true;
        }
    }

    private void VerticalAngle(float angle)
    {
        cameraAngleVertical = angle;
    }

    private void SettingsCamera()
    {
        MoveCameraTo(cameraAngleVertical, cameraAngle);
    }

    private void RegularCamera()
    {
        // Eases back toward the pivot angles captured in Start.
        MoveCameraTo(parentEulerAngels.x, parentEulerAngels.y);
    }

    private void MoveCameraTo(float angleVertical, float angleHorizontal)
    {
        float deltaTime = Time.deltaTime;
        // A 0.2 s hitch advances the smoothing only as far as a 0.05 s frame would.
        deltaTime = deltaTime > .05f ? .05f : deltaTime;

        // Pitch is capped at half the max speed (100 deg/s at the default 200) and yaw at the full
        // speed, and roll is forced to 0. SmoothDampAngle takes the short way across the 0/360
        // wrap.
        parentTransform.eulerAngles = new Vector3
            (
                Mathf.SmoothDampAngle(parentTransform.eulerAngles.x, angleVertical, ref currSpeedVertical, smoothTime, maxCameraSpeed / 2, deltaTime),
                Mathf.SmoothDampAngle(parentTransform.eulerAngles.y, angleHorizontal, ref currSpeed, smoothTime, maxCameraSpeed, deltaTime),
                0
            );

        // Field of view eases faster, with a smooth time of 0.2 s and a max speed of 600.
        mainCamera.fieldOfView = Mathf.SmoothDamp(mainCamera.fieldOfView, FoV, ref currFovSpeed, smoothTime / 3, maxCameraSpeed * 3, deltaTime);
    }

    void OnDestroy()
    {
        Instance = null;
        ObserveCamera.singleton.OnVerticalAngle -= VerticalAngle;
        ObserveCamera.singleton.OnSettings -= Settings;
    }

    private bool inited = false;
    /// <summary>
    /// These velocity fields carry SmoothDamp state from one frame to the next, and resetting them
    /// restarts the easing.
    /// </summary>
    private float currSpeed = 0f;
    private float currSpeedVertical = 0f;
    private float cameraAngle = 0;
    private float cameraAngleVertical = 0;
    private float currFovSpeed = 0f;
    private float fov = 0f;
    private bool settings = false;

    private bool AlmostEquals(float float1, float float2, float precision)
    {
        return (Mathf.Abs(float1 - float2) <= precision);
    }
}
