/*
 * Keeps one active-talent controller per usable ability id of a hero. Configure must come first,
 * because CreateControllers reads the static data and the user through the network manager and
 * passes the hero to each controller. CreateControllers replaces the whole list, UseAbility
 * forwards to the controller whose ability entity id matches, and Destroy stops every controller's
 * timers and empties the list.
 */
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Common;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.Entities;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.ActiveTalents
{
    /// <summary>
    /// Active talents of one hero in a match, one controller per selected active ability.
    /// </summary>
    public class HeroActiveTalentsController
    {
        private readonly List<BasicAbilityController> _abilityControllers = new List<BasicAbilityController>();
        private INetworkManager _networkManager;
        private Hero _hero;

        public List<BasicAbilityController> AbilityControllers
        {
            get { return _abilityControllers; }
        }

        public void Configure(INetworkManager networkManager, Hero hero)
        {
            _networkManager = networkManager;
            _hero = hero;
        }

        /// <summary>
        /// Passive abilities and ids missing from the static data get no controller. The user's own
        /// ability record is used when the user owns it, so its upgrade level counts.
        /// </summary>
        public void CreateControllers(int[] abilityIds)
        {
            // Destroying first makes a repeated call replace the controllers instead of appending;
            // a null array leaves the list empty.
            Destroy();
            if (abilityIds == null)
            {
                return;
            }

            var abilities = _networkManager.Client.StaticData.Abilities;
            foreach (var abilityId in abilityIds)
            {
                ComplexAbilitySettings settings;
                // Duplicate ids in the array each get their own controller, but UseAbility only
                // ever reaches the first one.
                if (!abilities.TryGetValue(abilityId, out settings) || settings.Normal == null)
                {
                    continue;
                }

                // Heroes that are not local always take this fallback, because FindUserAbility
                // returns null for them.
                var userAbility = FindUserAbility(abilityId) ?? new UserAbility(settings.DbEntity);
                _abilityControllers.Add(BasicAbilityController.Create(userAbility, settings.Normal, _hero));
            }
        }

        public void UseAbility(BasicAbilitySettings settings)
        {
            // Matches on the ability entity id; an ability without a controller is silently
            // ignored.
            var controller = _abilityControllers.FirstOrDefault(c => c.Settings.DbEntity.Id == settings.DbEntity.Id);
            if (controller != null)
            {
                controller.Use();
            }
        }

        public void Destroy()
        {
            foreach (var controller in _abilityControllers)
            {
                controller.Destroy();
            }
            // Cleared only after each controller is destroyed, so no dropped controller keeps its
            // timers running.
            _abilityControllers.Clear();
        }

        private UserAbility FindUserAbility(int abilityId)
        {
            var user = _networkManager.Client.User;
            if (user == null || user.DbEntity.Abilities == null || !_hero.IsLocal)
            {
                return null;
            }
            return user.DbEntity.Abilities.FirstOrDefault(a => a.AbilityId == abilityId);
        }
    }
}
