using QuaneRel.Context.Common;
using UnityEngine;

namespace UI.Match.Hud
{
    /// <summary>
    /// Ability cooldown timer on the HUD: whole seconds left, e.g. 7.4 s shows "7".
    /// </summary>
    public class HudAbilityTimerContext : TimerContext
    {
        protected override void ReloadStringValue(float remainSeconds)
        {
            AsString = Mathf.FloorToInt(remainSeconds).ToString();
        }
    }
}
