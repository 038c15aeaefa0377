/*
 * Publishes the most recently awakened instance through a static field, alongside references to
 * the crosshair's rect transforms.
 */
using UnityEngine;

public class CrosshairContainer : MonoBehaviour
{
    public static CrosshairContainer Instance;

    public RectTransform CrosshairParent;
    public RectTransform InnerSight;
    public RectTransform OuterSight;

    private void Awake()
    {
        Instance = this;
    }
}
