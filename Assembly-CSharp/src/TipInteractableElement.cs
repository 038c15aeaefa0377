using System;
using UnityEngine;

/// <summary>
/// A screen element a tutorial tip can point at: its view binding gives it its RectTransform and
/// listens to Activate (lift the element above the tutorial shade), Deactivate (put it back) and
/// Hide.
/// </summary>
public class TipInteractableElement
{
    private RectTransform _rectTransform;

    public event Action OnActivated;
    public event Action OnDeactivated;
    public event Action OnHide;

    public void SetRectTransform(RectTransform rectTransform)
    {
        _rectTransform = rectTransform;
    }

    public RectTransform GetRectTransform()
    {
        return _rectTransform;
    }

    public void Activate()
    {
        if (OnActivated != null)
        {
            OnActivated();
        }
    }

    public void Deactivate()
    {
        if (OnDeactivated != null)
        {
            OnDeactivated();
        }
    }

    public void Hide()
    {
        if (OnHide != null)
        {
            OnHide();
        }
    }
}
