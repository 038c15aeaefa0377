using UnityEngine;

/// <summary>
/// HUD damage indicators: each hit shows an arrow around the screen center pointing at the
/// attacker, relative to where the target looks, and fading out after a while.
/// </summary>
public class UIDamageManager : MonoBehaviour
{
    public static UIDamageManager instance;

    public Transform target;

    public GameObject MeleeIndicator;
    public GameObject RangeIndicator;
    public float IndicatorLifetime = 1f;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Removes the indicators left from an earlier match.
    /// </summary>
    public void Initialize()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// power (0.1 to 1) scales the indicator; ranged attackers use their own indicator.
    /// </summary>
    public void OnDamage(Transform attacker, float power, bool ranged)
    {
        var prefab = ranged ? RangeIndicator : MeleeIndicator;
        if (target == null || attacker == null || prefab == null)
        {
            return;
        }

        Vector3 direction = attacker.position - target.position;
        float angle = Vector3.Angle(new Vector3(target.forward.x, 0f, target.forward.z), new Vector3(direction.x, 0f, direction.z));
        // Attackers on the right give a negative turn around the screen's z axis.
        if (Vector3.Cross(target.forward, direction).y > 0)
        {
            angle = -angle;
        }

        var indicator = (GameObject)Instantiate(prefab);
        indicator.transform.parent = transform;
        indicator.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        indicator.transform.localScale = Vector3.one * power;
        Destroy(indicator, IndicatorLifetime);
    }
}
