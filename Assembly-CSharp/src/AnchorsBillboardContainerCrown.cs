/*
 * A badge billboard component that caches its game object in Awake for use by SetActive. Its
 * damage methods only dispose the subscription field, which starts as Disposable.Empty, so each of
 * those calls does nothing until a subscription is stored there.
 */
using System;
using DG.Tweening;
using EZData;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Component that attached to remote hero billboard anchor gameobject
/// </summary>
public class AnchorsBillboardContainerCrown : MonoBehaviour
{
    public Image KingBadge;

    private GameObject _cachedGo;

    private IDisposable _textColorDisposable = Disposable.Empty;

    private void Awake()
    {
        _cachedGo = gameObject;
    }

    public void SetActive(bool active)
    {
        // Needs Awake to have run, because _cachedGo is still null before that.
        _cachedGo.SetActive(active);
    }

    public void EnqueueIncomingDamage(float damage)
    {
        _textColorDisposable.Dispose();
    }

    private void FinishIncomingDamageAnimation()
    {
       _textColorDisposable.Dispose();

    }

    public void StopIncomingDamageAnimation()
    {
        _textColorDisposable.Dispose();
    }
}
