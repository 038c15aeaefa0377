/*
 * Sends named analytics events through FuseSDK.RegisterEvent, each with one string parameter and
 * one integer variable. Each Register method builds its name and values and passes them to
 * RegisterRegularEvent. That method sends at once if the session has started, or queues the send
 * otherwise. SetSessionStarted sets the flag and flushes the queue in arrival order. Two setters
 * keep the screen and hero names that later UI and ability-slot events read.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient.Heroes;

namespace QuaneRel.Configuration
{
    /// <summary>
    /// Game events for the Fuse analytics: each is a name, a parameter and a numeric variable.
    /// UI events carry the screen set by SetCurrentParameter; events before the session starts are
    /// kept and sent once it has.
    /// </summary>
    public class FuseboxxEventHandler
    {
        private const string UI_EVENT = "UI";

        /// <summary>
        /// Sends recorded before SetSessionStarted, in call order. They are flushed first-in
        /// first-out, so the analytics see events in the order they happened.
        /// </summary>
        private readonly Queue<Action> _pending = new Queue<Action>();
        private bool _sessionStarted;
        /// <summary>
        /// Empty until SetCurrentParameter is called, so UI events sent before that carry an empty
        /// screen name.
        /// </summary>
        private string _currentParameter = string.Empty;
        /// <summary>
        /// Set by whichever battle-hero setter ran last, and read only by
        /// RegisterActivateAbilitySlot.
        /// </summary>
        private string _currentBattleHero = string.Empty;

        public void SetSessionStarted()
        {
            // The flag is set before the flush, so any event registered from here on is sent
            // directly instead of queued. A second call finds the queue empty.
            _sessionStarted = true;
            while (_pending.Count > 0)
            {
                _pending.Dequeue()();
            }
        }

        public void SetCurrentParameter(UIParameter parameter)
        {
            // The enum member's name is stored, not its number.
            _currentParameter = parameter.ToString();
        }

        public void SetCurrentBattleHeroParameter(IdleHero hero)
        {
            _currentBattleHero = hero.Name;
        }

        public void SetCurrentBattleAbilityHeroParameter(Ability ability)
        {
            // An ability named "Fireball" of class "Mage" gives "Mage_Fireball". An ability with
            // no class gives just "Fireball".
            _currentBattleHero = ability.Class == null ? ability.Name : ability.Class.Name + "_" + ability.Name;
        }

        public void RegisterUIEvent(string element)
        {
            // Uses the screen stored when this call is made.
            RegisterUIEvent(_currentParameter, element);
        }

        public void RegisterUIEvent(UIParameter screen, string element)
        {
            RegisterUIEvent(screen.ToString(), element);
        }

        public void RegisterUIEvent(string screen, string element)
        {
            // The screen becomes the parameter name and the element its value, and the variable is
            // always "Battle Hero" = 0. For example, screen "Shop" with element "Buy" gives event
            // "UI" with Shop = Buy.
            RegisterRegularEvent(UI_EVENT, screen, element, "Battle Hero", 0);
        }

        public void RegisterMapEvent(UnityClient.GameMatch.Map map)
        {
            RegisterRegularEvent("Map", "Name", map.Name, "Mode", (int)map.GameMode);
        }

        public void RegisterTutorialStep(User user, int step, int secondsSinceLastStep)
        {
            // The step number is part of the event name, so step 3 is reported as its own event,
            // "Tutorial Step 3".
            RegisterRegularEvent("Tutorial Step " + step, "Level", user.Level.ToString(), "Seconds", secondsSinceLastStep);
        }

        public void RegisterEnergyRefillEvent(int price)
        {
            RegisterRegularEvent("Energy Refill", "Currency", "Gems", "Price", price);
        }

        public void RegisterActivateAbilitySlot(int price)
        {
            // The hero name is read now. A send that is queued keeps this value even if the hero
            // changes before the session starts.
            RegisterRegularEvent("Activate Ability Slot", "Hero", _currentBattleHero, "Price", price);
        }

        public void RegisterBattleHeroAbliity(Ability ability, string action)
        {
            // The action string serves as the parameter name, with the ability's name as its
            // value.
            RegisterRegularEvent("Battle Hero Ability", action, ability.Name, "Ability Id", ability.Id);
        }

        public void RegisterBattleHeroLevelUse(CharacterClass characterClass, int level)
        {
            RegisterRegularEvent("Battle Hero Level", "Hero", characterClass.Name, "Level", level);
        }

        public void RegisterAdvanceHero(CharacterClass characterClass, int characterLevel, int tier, int price)
        {
            // Level 10 and tier 2 give the value "Level 10, Tier 2", under the class name as the
            // parameter name.
            RegisterRegularEvent("Advance Hero", characterClass.Name, "Level " + characterLevel + ", Tier " + tier, "Price", price);
        }

        public void RegisterUnlockHeroEvent(IdleHero hero)
        {
            RegisterRegularEvent("Unlock Hero", "Hero", hero.Name, "Class Id", hero.ClassId);
        }

        public void RegisterJoinClan(User user)
        {
            RegisterRegularEvent("Join Clan", "Level", user.Level.ToString(), "User Id", user.Id);
        }

        public void RegisterLoginToFB(User user)
        {
            RegisterRegularEvent("Login To Facebook", "Level", user.Level.ToString(), "User Id", user.Id);
        }

        public void RegisterRegularEvent(string name, string paramName, string paramValue, string variableName, int variableValue)
        {
            // The lambda captures this call's arguments, so a queued send later delivers exactly
            // these values.
            Action send = () => FuseSDK.RegisterEvent(name, paramName, paramValue, variableName, variableValue);
            if (_sessionStarted)
            {
                send();
            }
            else
            {
                _pending.Enqueue(send);
            }
        }
    }
}
