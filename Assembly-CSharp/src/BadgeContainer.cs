/*
 * Shows a hero's badge on the billboard from a CustomBadgeContext. It is either a single premium
 * sprite or a layered custom badge built from a frame, two patterns, a blazon and an ornament.
 */
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that attached to remote hero billboard badge gameobject
/// </summary>
public class BadgeContainer : MonoBehaviour
{
    public GameObject CustomBadge;

    public Image Frame;
    public Image Mask;
    public Image Pattern1;
    public Image Pattern2;
    public Image Blazon;
    public Image Ornament;
    public Image Premium;

    private GameObject _cachedGo;

    private void Awake()
    {
        _cachedGo = gameObject;
    }

    public void SetActive(bool active)
    {
        _cachedGo.SetActive(active);
    }

    public void SetBadge(CustomBadgeContext badgeContext)
    {
        // The custom layers and the premium image are switched opposite to each other, so only one
        // of the two is active for a given badge.
        CustomBadge.SetActive(!badgeContext.IsPremium);
        Premium.gameObject.SetActive(badgeContext.IsPremium);

        // Premium badges return here and leave the custom layer sprites unchanged.
        if (badgeContext.IsPremium)
        {
            Premium.sprite = badgeContext.PremiumSprite;
            return;
        }

        Frame.sprite = badgeContext.Base.Frame;
        Mask.sprite = badgeContext.Base.Frame;
        Pattern1.sprite = badgeContext.Base.Pattern1;
        Pattern2.sprite = badgeContext.Base.Pattern2;
        Blazon.sprite = badgeContext.Blazon.Icon;
        Ornament.sprite = badgeContext.Ornament.Icon;
    }
}
