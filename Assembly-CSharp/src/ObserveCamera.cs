using System;
using UnityEngine;

/// <summary>
/// Menu orbit camera input: turns presses, drags and taps on the 3D scene into events, relays the
/// window and settings changes to the cameras, and turns toward an armor spec point on request.
/// </summary>
public class ObserveCamera : MonoBehaviour
{
    public static ObserveCamera singleton;

    /// <summary>
    /// A press that moves less than this many pixels counts as a tap.
    /// </summary>
    private const float CLICK_THRESHOLD = 10f;
    private const float SPEC_TURN_SPEED = 3f;

    public event Action OnPressed;
    public event Action OnReleased;
    public event Action<Vector2> OnDraged;
    public event Action OnPointClick;
    public event Action<float> OnVerticalAngle;
    public event Action<bool, float> OnSettings;
    public event Action<bool> OnUpdateWindow;
    public event Action<bool> OnOrbitCameraStateChange;

    private bool _orbitEnabled = true;
    private bool _pressed;
    private bool _dragged;
    private Vector3 _pressPosition;
    private Vector3 _lastPosition;
    private Quaternion _startRotation;
    private Transform _specTarget;
    private bool _turning;

    private void Awake()
    {
        singleton = this;
        _startRotation = transform.rotation;
    }

    private void Update()
    {
        if (!_orbitEnabled)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            _pressed = true;
            _dragged = false;
            _pressPosition = _lastPosition = Input.mousePosition;
            Raise(OnPressed);
        }
        else if (_pressed && Input.GetMouseButton(0))
        {
            Vector3 position = Input.mousePosition;
            Vector3 delta = position - _lastPosition;
            _lastPosition = position;
            if ((position - _pressPosition).magnitude > CLICK_THRESHOLD)
            {
                _dragged = true;
            }
            if (delta != Vector3.zero && OnDraged != null)
            {
                OnDraged(new Vector2(delta.x, delta.y));
            }
        }

        if (_pressed && Input.GetMouseButtonUp(0))
        {
            _pressed = false;
            Raise(OnReleased);
            if (!_dragged)
            {
                Raise(OnPointClick);
            }
        }
    }

    /// <summary>
    /// Eases toward the spec point while one is set, and back to the start view once, after it is
    /// cleared.
    /// </summary>
    private void LateUpdate()
    {
        if (!_turning)
        {
            return;
        }
        var goal = SpecRotation();
        transform.rotation = Quaternion.Slerp(transform.rotation, goal, Time.deltaTime * SPEC_TURN_SPEED);
        _turning = _specTarget != null || Quaternion.Angle(transform.rotation, goal) > 0.1f;
    }

    private Quaternion SpecRotation()
    {
        return _specTarget != null ? Quaternion.LookRotation(_specTarget.position - transform.position) : _startRotation;
    }

    /// <summary>
    /// Turns toward the spec point, or back to the start view when spec is false or the point is
    /// null; immediately skips the easing.
    /// </summary>
    public void Spec(bool spec, Transform target, bool immediately)
    {
        _specTarget = spec ? target : null;
        _turning = true;
        if (immediately)
        {
            transform.rotation = SpecRotation();
        }
    }

    public void Settings(bool settings, float angle = 0f)
    {
        if (OnSettings != null)
        {
            OnSettings(settings, angle);
        }
    }

    public void VerticalAngle(float angle)
    {
        if (OnVerticalAngle != null)
        {
            OnVerticalAngle(angle);
        }
    }

    public void UpdateWindow(bool heroesScreen)
    {
        if (OnUpdateWindow != null)
        {
            OnUpdateWindow(heroesScreen);
        }
    }

    /// <summary>
    /// While the orbit camera is off, presses and drags are ignored.
    /// </summary>
    public void OrbitCameraStateChange(bool state)
    {
        _orbitEnabled = state;
        _pressed = false;
        if (OnOrbitCameraStateChange != null)
        {
            OnOrbitCameraStateChange(state);
        }
    }

    private static void Raise(Action handler)
    {
        if (handler != null)
        {
            handler();
        }
    }

    private void OnDestroy()
    {
        if (singleton == this)
        {
            singleton = null;
        }
    }
}
