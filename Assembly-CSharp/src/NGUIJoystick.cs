using System;
using UnityEngine;

/// <summary>
/// On-screen thumb stick. position is the stick's deflection from the centre of its pad, each axis
/// from -1 to 1, with a length of at most 1; radius is the full deflection in screen units.
/// </summary>
public class NGUIJoystick : MonoBehaviour
{
    public int radius = 100;

    public Vector2 position;

    public event Action OnPressed;
    public event Action OnReleased;
    public event Action OnInitialized;

    private bool _pressed;

    /// <summary>
    /// Centres the stick and tells the listeners to take up the current settings again.
    /// </summary>
    public void Init()
    {
        _pressed = false;
        SetPosition(Vector2.zero);
        if (OnInitialized != null)
        {
            OnInitialized();
        }
    }

    /// <summary>
    /// A press at Vector3.zero presses the stick at the pad's centre; any other point is a screen
    /// position.
    /// </summary>
    public void OnPress(bool pressed, Vector3 screenPosition)
    {
        if (!enabled)
        {
            return;
        }

        _pressed = pressed;
        if (pressed)
        {
            SetPosition(screenPosition == Vector3.zero ? Vector2.zero : ToDeflection(screenPosition));
            if (OnPressed != null)
            {
                OnPressed();
            }
        }
        else
        {
            SetPosition(Vector2.zero);
            if (OnReleased != null)
            {
                OnReleased();
            }
        }
    }

    public void OnDrag(Vector2 screenPosition, Vector2 delta)
    {
        if (!enabled || !_pressed)
        {
            return;
        }

        SetPosition(ToDeflection(screenPosition));
    }

    /// <summary>
    /// The pad is the stick's parent; without one the stick's own start point is the centre.
    /// </summary>
    private Vector2 ToDeflection(Vector3 screenPosition)
    {
        var centre = transform.parent != null ? transform.parent.position : transform.position;
        var offset = new Vector2(screenPosition.x - centre.x, screenPosition.y - centre.y) / Mathf.Max(radius, 1);
        return offset.sqrMagnitude > 1f ? offset / offset.magnitude : offset;
    }

    private void SetPosition(Vector2 deflection)
    {
        position = deflection;
        transform.localPosition = new Vector3(deflection.x * radius, deflection.y * radius, 0f);
    }
}
