/*
 * Picks the HUD tint for a buff icon by name. Four listed names get green (77, 249, 85), and every
 * other name gets red-orange (255, 44, 0), both fully opaque.
 */
using System;
using UnityEngine;

/// <summary>
/// Manages buff icons
/// </summary>
public static class BuffIconColorManager
{
    public static Color32 GetColorForHudIcons(string buffName)
    {

        // The match is ordinal and case-sensitive, so IconBuffManager lowercases names before
        // calling. A null buffName throws.
        if (buffName.Equals("blessedland") 
            || buffName.Equals("earthabsorbtion") 
            || buffName.Equals("firearmor") 
            || buffName.Equals("invisibility"))
            return new Color32(77, 249, 85, 255);
        else
            return new Color32(255, 44, 0, 255);

    }


}
