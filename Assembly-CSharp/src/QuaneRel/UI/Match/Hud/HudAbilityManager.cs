/*
 * Keeps two bound lists for the match HUD: one talent button context per ability controller and
 * one buff icon context per active buff. Every button's click goes through one private handler, so
 * Destroy must unsubscribe it before disposing the button, and Configure just runs Destroy to
 * start empty. The mana and dependency updates only change flags on buttons that already exist, so
 * the buttons must be created first.
 */
using System;
using System.Collections.Generic;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Utils;
using UnityClient.AbilitySystem.ActiveTalents;
using UnityClient.AbilitySystem.Buffs;

namespace QuaneRel.UI.Match.Hud
{
    /// <summary>
    /// HUD part for the local hero's active talent buttons and buff icons; a talent button click is
    /// passed on through OnAbilityClickEvent.
    /// </summary>
    public class HudAbilityManager : EZData.Context
    {
        /// <summary>
        /// Items enter these lists only through the create and add methods and leave only through
        /// Destroy or RemoveBuffFromHud.
        /// </summary>
        private readonly Collection<HudAbilityContext> _privateActiveTalents = new Collection<HudAbilityContext>();
        private readonly Collection<BuffHudContext> _privateBuffs = new Collection<BuffHudContext>();

        public event Action<UserAbility> OnAbilityClickEvent;

        public Collection<HudAbilityContext> ActiveTalents
        {
            get { return _privateActiveTalents; }
        }

        public Collection<BuffHudContext> Buffs
        {
            get { return _privateBuffs; }
        }

        /// <summary>
        /// Starts the HUD with no buttons and no buffs.
        /// </summary>
        public void Configure()
        {
            Destroy();
        }

        /// <summary>
        /// Appends without clearing, so calling it twice without Destroy or Configure in between
        /// doubles the buttons.
        /// </summary>
        public void CreateActiveTalentsButtons(IEnumerable<BasicAbilityController> abilityControllers)
        {
            foreach (var controller in abilityControllers)
            {
                var hudAbility = HudAbilityContext.Create();
                hudAbility.Configure(controller);
                // Destroy undoes each of these subscriptions; a button dropped without it would
                // keep calling this manager.
                hudAbility.OnAbilityClick += HudAbility_OnAbilityClick;
                ActiveTalents.Add(hudAbility);
            }
        }

        public void AddBuffToHud(IBasicBuffController buffController)
        {
            var buff = BuffHudContext.Create();
            buff.Configure(buffController);
            Buffs.Add(buff);
        }

        public void RemoveBuffFromHud(IBasicBuffController buffController)
        {
            for (int i = 0; i < Buffs.Count; i++)
            {
                var buff = Buffs.GetItem(i);
                // Matches by controller reference and removes only the first match. A controller
                // added twice needs two calls, and an unknown controller is ignored.
                if (buff.BuffController == buffController)
                {
                    buff.Deactivate();
                    Buffs.Remove(buff);
                    return;
                }
            }
        }

        /// <summary>
        /// Marks each talent whose mana cost is above the current mana.
        /// </summary>
        public void CheckTalentManacost(int mana)
        {
            for (int i = 0; i < ActiveTalents.Count; i++)
            {
                var hudAbility = ActiveTalents.GetItem(i);
                // The comparison is strict: with mana 30, a cost of 30 stays usable while a cost
                // of 31 is marked.
                hudAbility.NoMana = hudAbility.Manacost > mana;
            }
        }

        /// <summary>
        /// Enables or disables only the talents that depend on another one.
        /// </summary>
        public void UpdateDependedTalents(bool enable)
        {
            for (int i = 0; i < ActiveTalents.Count; i++)
            {
                var hudAbility = ActiveTalents.GetItem(i);
                if (TalentsUtility.DependsTalent(hudAbility.AbilityId))
                {
                    // Talents that don't depend on another keep their Disabled value.
                    hudAbility.Disabled = !enable;
                }
            }
        }

        public void Destroy()
        {
            for (int i = 0; i < ActiveTalents.Count; i++)
            {
                var hudAbility = ActiveTalents.GetItem(i);
                hudAbility.OnAbilityClick -= HudAbility_OnAbilityClick;
                hudAbility.Dispose();
            }
            // The list is cleared after the loop, not inside it, so the indices stay stable while
            // each button is unsubscribed and disposed.
            ActiveTalents.Clear();

            for (int i = 0; i < Buffs.Count; i++)
            {
                Buffs.GetItem(i).Deactivate();
            }
            Buffs.Clear();
        }

        private void HudAbility_OnAbilityClick(UserAbility ability)
        {
            if (OnAbilityClickEvent != null)
            {
                OnAbilityClickEvent(ability);
            }
        }
    }
}
