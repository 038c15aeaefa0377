using UnityEngine;

/// <summary>
/// Scene object holding the armor spec points of the menu, one MenuSpec child per armor title.
/// </summary>
public class MenuSpecs : MonoBehaviour
{
    public static MenuSpecs singleton;

    private void Awake()
    {
        singleton = this;
    }

    /// <summary>
    /// Returns the spec whose object is named after the armor title, or null.
    /// </summary>
    public MenuSpec Spec(string name)
    {
        foreach (var spec in GetComponentsInChildren<MenuSpec>(true))
        {
            if (spec.name == name)
            {
                return spec;
            }
        }
        return null;
    }

    private void OnDestroy()
    {
        if (singleton == this)
        {
            singleton = null;
        }
    }
}
