/*
 * Spins this object about the world up axis to follow horizontal drags reported by ObserveCamera.
 * A press starts a per-frame ease toward the dragged angle. A release lets the easing run for five
 * more seconds and then stops it. Both subscriptions are disposed on destroy, together with the
 * camera event handlers.
 */
using System;
using UniRx;
using UnityEngine;

public class HeroSpin : MonoBehaviour
{
    private Transform _cachedTr = null;
    private bool moving;
    private float _dragSpeed = 0.3f;
    private float _rotationAngle = 0;
    private IDisposable _disposable = Disposable.Empty;
    private IDisposable _lerpDisposable = Disposable.Empty;

    private void Awake()
    {
        _cachedTr = transform;
    }

    private void Start()
    {
        if (ObserveCamera.singleton != null)
        {
            ObserveCamera.singleton.OnPressed += MoveStart;
            ObserveCamera.singleton.OnReleased += MoveFinish;
            ObserveCamera.singleton.OnDraged += OnDraged;
        }
    }

    private void MoveStart()
    {
        // Disposing first cancels a pending stop timer from an earlier release and avoids running
        // two update loops.
        _lerpDisposable.Dispose();
        _disposable.Dispose();
        moving = true;
        _disposable = Observable.EveryUpdate().Subscribe(_ => { Rotate(); });
    }

    private void MoveFinish()
    {
        moving = false;
        _lerpDisposable = Observable.Timer(TimeSpan.FromSeconds(5)).Subscribe(_ =>
        {
            _disposable.Dispose();
            _lerpDisposable.Dispose();
        });
    }

    private void OnDraged(Vector2 delta)
    {
        // A drag of 10 units to the right lowers the target angle by 3 degrees.
        _rotationAngle -= delta.x * _dragSpeed;
    }

    private void Rotate()
    {
        var newRotation = Quaternion.AngleAxis(_rotationAngle, Vector3.up);
        // Using deltaTime as the Slerp fraction eases toward the target instead of snapping to it.
        _cachedTr.rotation = Quaternion.Slerp(_cachedTr.rotation, newRotation, Time.deltaTime);
    }

    private void OnDestroy()
    {
        _disposable.Dispose();
        _lerpDisposable.Dispose();
        if (ObserveCamera.singleton != null)
        {
            ObserveCamera.singleton.OnPressed -= MoveStart;
            ObserveCamera.singleton.OnReleased -= MoveFinish;
            ObserveCamera.singleton.OnDraged -= OnDraged;
        }
    }
}
