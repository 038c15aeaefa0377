/*
 * Drives the billboard over a remote hero. It covers the nickname, the health image, the team
 * flags, a crown with an exclamation text child, and a floating incoming-damage number. Awake
 * caches the game object, the transform, the crown's image and rect transform, and the crown's
 * first child as the exclamation text, so the other methods need Awake to have run first. The
 * crown and exclamation methods change only alpha and scale and keep the existing RGB.
 * EnqueueIncomingDamage restarts the damage clip with a new number, and
 * StopIncomingDamageAnimation clears it.
 */
using System;
using DG.Tweening;
using EZData;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using SimpleLogger;

/// <summary>
/// Component that attached to remote hero billboard anchor gameobject
/// </summary>
public class AnchorsBillboardContainer : MonoBehaviour
{
    public Text Nickname;
    public Image Hp;
    public Animation IncomingDamageAnimation;
    public Text IncomingDamage;
    public Transform Sight;
    public GameObject Crown;
    public Animator CrownAnimator;
    public GameObject BlueFlag;
    public GameObject RedFlag;

    private GameObject _cachedGo;
    private Transform _cachedTr;

    private Image _crownImage;
    private Text _exclamation;

    private RectTransform _crownTr;
    private RectTransform _exclamationTr;

    /// <summary>
    /// Starts as Disposable.Empty so Dispose can be called before any subscription is stored, with
    /// no null check needed.
    /// </summary>
    private IDisposable _textColorDisposable = Disposable.Empty;

    private void Awake()
    {
        _cachedGo = gameObject;
        _cachedTr = transform;

        _crownImage = Crown.GetComponent<Image>();
        _crownTr = Crown.GetComponent<RectTransform>();
        // The crown must have at least one child, and that first child must carry a Text, or the
        // exclamation fields cannot be filled.
        _exclamationTr = _crownTr.transform.GetChild(0).GetComponent<RectTransform>();
        _exclamation = _exclamationTr.GetComponent<Text>();
    }

    public void SetActive(bool active)
    {
        if (_cachedGo != null)
        {
            _cachedGo.SetActive(active);
        }

        // Any toggle hides the exclamation by setting alpha to 0, even when activating, so it has
        // to be shown again through SetExclamationStatus afterwards.
        _exclamation.color = new Color(
            _exclamation.color.r,
            _exclamation.color.g,
            _exclamation.color.b,
            0);
    }

    public void SetExclamationStatus(bool activeExclamation)
    {
        Logger.Log<AnchorsBillboardContainer>("SetExclamationStatus", false);
        // True gives alpha 1 and false gives alpha 0. The RGB stays at whatever it was before.
        _exclamation.color = new Color(
            _exclamation.color.r,
            _exclamation.color.g,
            _exclamation.color.b,
            activeExclamation ? 1 : 0);

        // Scale goes back to one in both cases, which undoes any scaling left from an earlier
        // state.
        _exclamationTr.localScale =  Vector3.one;

    }

    public void ResetCrownStatus()
    {
        Logger.Log<AnchorsBillboardContainer>("ResetCrownStatus", false);
        // Returns early if Awake has not cached the crown's rect transform.
        if (_crownTr == null)
        {
            return;
        }
        _crownImage.color = new Color(
            _crownImage.color.r,
            _crownImage.color.g,
            _crownImage.color.b,
            1);

        _crownTr.localScale = Vector3.one;

    }

    public void EnqueueIncomingDamage(float damage)
    {
        // If a hit arrives mid-animation, the running clip is stopped so the new number replaces
        // the old one before the clip plays again.
        if (IncomingDamageAnimation.isPlaying)
        {
            IncomingDamageAnimation.Stop();
        }

        _textColorDisposable.Dispose();

        // Zero and positive amounts show in green and negative amounts in red. For example, 25
        // appears green and -12.5 appears red.
        IncomingDamage.color = damage >= 0 ? Color.green : Color.red;
        IncomingDamage.text = damage.ToString();

        IncomingDamageAnimation.Play();
    }

    /// <summary>
    /// Colours and fills the text the same way as EnqueueIncomingDamage, but plays without stopping
    /// a running clip or disposing the subscription.
    /// </summary>
    private void StartAnimation(float damage)
    {
        IncomingDamage.color = damage >= 0 ? Color.green : Color.red;
        IncomingDamage.text = damage.ToString();

        IncomingDamageAnimation.Play();
    }

    /// <summary>
    /// Clears the number without stopping the animation clip.
    /// </summary>
    private void FinishIncomingDamageAnimation()
    {
        _textColorDisposable.Dispose();
        IncomingDamage.text = string.Empty;
    }

    public void StopIncomingDamageAnimation()
    {
        _textColorDisposable.Dispose();
        IncomingDamage.text = string.Empty;
        IncomingDamageAnimation.Stop();
    }
}
