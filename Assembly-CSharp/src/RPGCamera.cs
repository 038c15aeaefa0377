/*
 * Places a third-person camera that sits under a pivot transform, updating it each LateUpdate from
 * the local hero's movement. The pivot's pitch follows the slope the hero moves along and its yaw
 * swings against turn input. The camera's distance behind the pivot grows with speed. An
 * RPGClipPlane frustum check then pulls it in when something lies in between. Initialize ties
 * ResetView to the hero's respawn; edit mode stops the automatic motion and hides blur.
 */
using UnityClient.Heroes.Models;
using UnityEngine;

using UnityClient;

public class RPGCamera : MonoBehaviour
{
    public static RPGCamera singleton;

    public Vector3 CameraPivotLocalPosition = new Vector3(0, 0.7f, 0);

    
    public float DistanceSmoothTime = 0.5f;
    public float MinSpeedDistance = 1f;       
    public float MaxSpeedDistance = 1.4f;     // distance to camera pivot at max speed 
    public float HyperJumpDistance = 1.8f;  // distance to camera pivot at hyper jump
    public Vector3 StartPos = new Vector3(0, 0.3f, 0.0f);

    private Vector3 _desiredPosition;
    private float _desiredDistance;
    private float _distanceSmooth;
    private float _distanceCurrentVelocity;

    public float CameraMaxVelocity = 20;

    public float TurnMaxVelocity = 50f;
    public float TurnVerticalMaxVelocity = 40f;  // turning camera at vertical
    public float MaxAngle = 45;           // maximum horizontal turn of the camera when the character turns to the left or right side
    public float maxClimbAngle = -15f;    // maximum angle of inclination of the camera when character is ascending (i.e. moving upwards on terrain)                     
    public float maxDescendAngle = 25f;   // maximum angle of inclination of the camera when character is descending (i.e. moving downwards on terrain)                    
    public float TurnSmoothTime = 0.5f;  // turn smooth time, if it equals 0, the camera is moving without any smoothness, i.e. realtime game FPS-style
    private float _turnCurrentVelocity;

    private float _desiredAngle;                 // auxiliary identifier for turning camera at horizontal, that is desired angle
    private float _currAngle;                    // auxiliary identifier for turning camera at horizontal, that is current angle
    private float _desiredVerticalAngle;         // auxiliary identifier for turning camera at vertical, that is desired angle
    private float _currVerticalAngle;            // auxiliary identifier for turning camera at vertical, that is current angle

    private Transform _parent;
    private Transform _cameraTr;
    private Camera _camera;
    private float _originalNearClipPlane;
    private bool _isOriginalNearClipPlane = true;
    private readonly RPGClipPlane _rpgClipPlane = new RPGClipPlane();
    /// <summary>
    /// Computed only in Start, so later changes to MinSpeedDistance do not update it.
    /// </summary>
    public float _halfMinSpeedDistance;
    public bool autoNearClipPlane;

    float _settingsVerticalAngle;
    BlurEffect _blur;
    bool _blurEnabled;
    Hero _localHero;

    bool upDown;
    float _closestDistance, _lastDesiredVerticalAngle;

    void Awake()
    {
        singleton = this;
    }

    public bool Blur
    {
        set
        {
            _blurEnabled = value;
            _blur.enabled = value && !_editMode;
        }       
    }

    void Start()
    {
        _camera                 = GetComponent<Camera>();
        _originalNearClipPlane  = GetComponent<Camera>().nearClipPlane;
        _halfMinSpeedDistance   = MinSpeedDistance / 2;
        _cameraTr               = transform;
        _parent                 = _cameraTr.parent;
        _parent.localPosition   = CameraPivotLocalPosition;
        ResetView();

        _blur                   = GetComponent<BlurEffect>();
    }

    public void Initialize(Hero localHero)
    {
        if (_localHero != null)
        {
            _localHero.OnRespawned -= ResetView;
        }
        _localHero = localHero;
        _localHero.OnRespawned += ResetView;
    }

    public bool HyperJump { get; set; }

    bool _editMode;

    void LateUpdate()
    {
        if (_editMode)
        {
            _cameraTr.localPosition = GetCameraPosition(_distanceSmooth);
            return;
        }

        var delta               = Time.deltaTime;
        // E.g. Velocity -3 with MaxSpeed 6 gives 0.5; 0 when there is no hero.
        var velocityRatio       = _localHero == null || _localHero.MaxSpeed == 0 ? 0 : Mathf.Abs(_localHero.Velocity) / _localHero.MaxSpeed;

        if (HyperJump)
        {
            _desiredVerticalAngle = 60f;
        }
        else
        {
            // The speed test also keeps _localHero non-null here, and the 0.95 bound keeps the
            // ratio inside Asin's range. A ratio of 0.5 gives -30 degrees, clamped to -15 by
            // maxClimbAngle; -0.2 gives about 11.5, raised to at least the settings angle and
            // capped at maxDescendAngle.
            if (velocityRatio > .1 && Mathf.Abs(_localHero.MoveY/_localHero.Velocity) < 0.95)
            {
                _desiredVerticalAngle   = -Mathf.Rad2Deg * Mathf.Asin(_localHero.MoveY/_localHero.Velocity);
                upDown                  = Mathf.Abs(_desiredVerticalAngle) > 7f;
                if (_desiredVerticalAngle < -7)
                {
                    _desiredVerticalAngle = Mathf.Clamp(_desiredVerticalAngle, maxClimbAngle, -7);
                }
                else
                {
                    _desiredVerticalAngle = Mathf.Min(Mathf.Max(_desiredVerticalAngle, _settingsVerticalAngle), maxDescendAngle);
                }

                if (upDown)
                {
                    _lastDesiredVerticalAngle = _desiredVerticalAngle;
                }
            }
            else if (upDown)
            {
                _desiredVerticalAngle       = _lastDesiredVerticalAngle;
            }
            else
            {
                // With nothing within 3 units ahead on layer mask 4096 the pitch returns to the
                // settings angle, otherwise it tilts to maxDescendAngle.
                _desiredVerticalAngle   = _localHero == null || !Physics.Raycast(_localHero.Position, _localHero.Transform.Forward, 3.0f, 4096) ? _settingsVerticalAngle : maxDescendAngle;
            }
        }

        // A fixed rate: 40 degrees per second by default, 24 on slopes, so at 60 frames per second
        // about 0.67 or 0.4 degrees a frame.
        _currVerticalAngle      = Mathf.MoveTowardsAngle(_currVerticalAngle, _desiredVerticalAngle, TurnVerticalMaxVelocity * delta * (upDown ? 0.6f : 1f));

        // With the default MaxAngle, Rotation01 = 1 targets -45 degrees; it is zeroed after
        // reading, so yaw eases back to 0 unless it is set again each frame.
        _desiredAngle           = HyperJump || _localHero == null ? 0 : -MaxAngle * _localHero.Rotation01;
        if (_localHero != null)
        {
            _localHero.Rotation01 = 0f;
        }


        _currAngle              = Mathf.SmoothDampAngle(_currAngle, _desiredAngle, ref _turnCurrentVelocity, TurnSmoothTime, TurnMaxVelocity, delta);
        _parent.localEulerAngles       = new Vector3(_currVerticalAngle, _currAngle, 0f);

        // E.g. ratio 0.5 gives Lerp(1, 1.4, 0.5) = 1.2.
        _desiredDistance        = HyperJump ? HyperJumpDistance : Mathf.Lerp(MinSpeedDistance, MaxSpeedDistance, velocityRatio);
        _desiredPosition        = GetCameraPosition(_desiredDistance);

        _closestDistance        = _rpgClipPlane.Configure(_parent.TransformPoint(_desiredPosition), _parent.position).CheckViewFrustum();
        // Any result other than -1 is taken as the closest distance the camera may have.
        if(_closestDistance != -1)
        {
            // Below half the minimum (0.5 by default), the camera is eased toward that half
            // distance instead of going closer. If autoNearClipPlane is set, the near clip plane
            // is pushed out by the gap instead.
            if (_closestDistance < _halfMinSpeedDistance)
            {
                _desiredDistance = Mathf.SmoothDamp(_distanceSmooth, _halfMinSpeedDistance, ref _distanceCurrentVelocity, DistanceSmoothTime, CameraMaxVelocity, delta);
                if(autoNearClipPlane) _camera.nearClipPlane = _desiredDistance - _closestDistance;
                _closestDistance = _desiredDistance;
                _isOriginalNearClipPlane = false;
            }
            else if(!_isOriginalNearClipPlane && autoNearClipPlane)
            {
                _camera.nearClipPlane = _originalNearClipPlane;
            }
            // Moving out is smoothed, but moving in snaps at once so the camera never stays beyond
            // the limit.
            if (_distanceSmooth < _closestDistance)
            {
                _distanceSmooth = Mathf.SmoothDamp(_distanceSmooth, _closestDistance, ref _distanceCurrentVelocity, DistanceSmoothTime, CameraMaxVelocity, delta);
            }
            else
            {
                _distanceSmooth = _closestDistance;
            }
        }
        else
        {
            if(!_isOriginalNearClipPlane && autoNearClipPlane)
            {
                _camera.nearClipPlane = _originalNearClipPlane;
            }
            // _distanceCurrentVelocity is shared by every distance SmoothDamp, so switching
            // branches keeps the current speed.
            _distanceSmooth = Mathf.SmoothDamp(_distanceSmooth, _desiredDistance, ref _distanceCurrentVelocity, DistanceSmoothTime, CameraMaxVelocity, delta);
        }
        _cameraTr.localPosition = GetCameraPosition(_distanceSmooth);        
    }

    Vector3 GetCameraPosition(float distance)
    {
        // E.g. distance 1.2 with the default StartPos gives (0, 0.3, -1.2), behind the pivot along
        // its local Z axis.
        return StartPos - Vector3.forward * distance;
    }


    public void ResetView()
    {
        HyperJump   = false;
        upDown      = false;

        _currAngle = _desiredAngle = 0;
        // The settings angle is cached only here, so a changed camera angle takes effect at the
        // next reset.
        _currVerticalAngle = _desiredVerticalAngle = _settingsVerticalAngle = SettingsDataSerializer.Instance.SettingsData.CameraAngle;
        _lastDesiredVerticalAngle = 0;
        _turnCurrentVelocity = 0;
        _desiredDistance = _distanceSmooth = MinSpeedDistance;
        _distanceCurrentVelocity = 0;
    }

    public void SetEditMode(bool value)
    {
        // Leaving edit mode resets the view; re-applying Blur restores the requested blur state,
        // which is hidden while editing.
        if(_editMode && !value)
            ResetView();
        _editMode = value;
        Blur = _blurEnabled;
    }

    public void PreviewVerticalAngle(float vAngle)
    {
        // In edit mode LateUpdate sets only position, so this previewed rotation stays until edit
        // mode ends.
        if(_editMode)
            _parent.localEulerAngles = new Vector3(vAngle, _currAngle, 0);
    }

    
    void OnDestroy()
    {
        singleton = null;
    }
}
