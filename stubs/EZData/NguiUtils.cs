// Stand-in for NData's NguiUtils: helpers over the view hierarchy.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class NguiUtils
{
    public static void SetVisible(GameObject gameObject, bool visible)
    {
        gameObject.SetActive(visible);
    }

    public static void SetVisible(Component component, bool visible)
    {
        component.gameObject.SetActive(visible);
    }

    /// <summary>
    /// The first component of type T (an interface, say) on the object or above it.
    /// </summary>
    public static T GetComponentInParentsAs<T>(GameObject gameObject) where T : class
    {
        for (var t = gameObject.transform; t != null; t = t.parent)
        {
            foreach (var component in t.GetComponents<Component>())
            {
                var found = component as T;
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }

    public static List<T> GetComponentsInChildrenAs<T>(GameObject gameObject) where T : class
    {
        var result = new List<T>();
        foreach (var component in gameObject.GetComponentsInChildren<Component>(true))
        {
            var found = component as T;
            if (found != null)
            {
                result.Add(found);
            }
        }
        return result;
    }

    /// <summary>
    /// Turns the uGUI buttons under root on or off, leaving those under the ignored transforms as they are.
    /// </summary>
    public static void SetUguiButtonsEnabledInChildren(Transform root, bool enabled, Transform[] ignore)
    {
        foreach (var button in root.GetComponentsInChildren<Button>(true))
        {
            if (!IsUnder(button.transform, ignore))
            {
                button.interactable = enabled;
            }
        }
    }

    private static bool IsUnder(Transform t, Transform[] roots)
    {
        if (roots == null)
        {
            return false;
        }
        for (; t != null; t = t.parent)
        {
            if (System.Array.IndexOf(roots, t) >= 0)
            {
                return true;
            }
        }
        return false;
    }
}
