/*
 * Tracks the buffs shown on a remote hero as a map from each buff to its activation time. It
 * paints them onto a list of UISprites supplied through Configure, which must be called before any
 * sprite work. Sprite slots follow the dictionary's enumeration order. RemoveBuff blanks every
 * slot and repaints the remaining buffs so they move into the freed slots.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using QuaneRel.Client;

/// <summary>
/// Manages buff icons
/// </summary>
[Obsolete("Use BuffIconManager instead")]
public class IconBuffManager
{ 
    private List<UISprite> _sprites;

    // Buffs GO are blinking after they state equals <allowedDurationPart>
    private readonly float _blinkAfterBuffDurationPart = 0.5f;

    private readonly Dictionary<ActorBuff, float> _buffs = new Dictionary<ActorBuff, float>();

    public void Configure(List<UISprite> sprites)
    {
        _sprites = sprites;
    }

    public int BuffCount { get { return _buffs.Count; } }

    public void AddBuff(ActorBuff buff, float activatedTime)
    {
        // Adding the same buff twice throws. Adding does not repaint, so RecalculateBuffs must run
        // afterwards for the new buff to appear.
        _buffs.Add(buff, activatedTime);
    }

    public void RemoveBuff(ActorBuff buff)
    {
        _buffs.Remove(buff);
        ClearBuffs();
        RecalculateBuffs();
    }


    public void RecalculateBuffs()
    {
        int spriteIndex = 0;
        foreach (var buff in _buffs.Keys)
        {
            // The sprite name is remote_ plus the lowercased buff name, so FireArmor becomes
            // remote_firearmor with the green tint. The list needs at least as many sprites as
            // there are buffs.
            _sprites[spriteIndex].spriteName = "remote_" + buff.SharedSettings.Name.ToLower();
            _sprites[spriteIndex].color = BuffIconColorManager.GetColorForHudIcons(buff.SharedSettings.Name.ToLower());

            spriteIndex++;
        }
    }

    public void ClearBuffs()
    {
        foreach(var spr in _sprites)
        {
            spr.spriteName = string.Empty;
        }
    }

    public void UpdateAlpha()
    {
        for (int i = 0;i < _buffs.Count; i++)
        {
            // The base duration is scaled by 0.001, as if in milliseconds. With a base of 10000,
            // 10000 × 0.5 × 0.001 = 5, so blinking starts 5 seconds after activation, measured
            // against Time.time.
            if(Time.time - _buffs.ElementAt(i).Value > (_buffs.ElementAt(i).Key.SharedSettings.Duration.Value.Base * _blinkAfterBuffDurationPart * 0.001f))
            {
                // Each call past the threshold flips alpha between 0 and 255, so the blink speed
                // follows how often UpdateAlpha runs.
                _sprites[i].alpha = (_sprites[i].alpha > 128)?0:255;
            }
        }
    }
}
