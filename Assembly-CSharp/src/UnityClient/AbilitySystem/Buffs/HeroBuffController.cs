/*
 * Keeps a list of BasicBuffControllers and matches ActorBuffs to them by equal SharedSettings.
 * CreateController registers an inactive controller. ActivateBuff starts the first inactive match,
 * and DeactivateBuff stops the first active match and removes it from the list, so each registered
 * controller goes through at most one activation cycle.
 */
using JetBrains.Annotations;
using QuaneRel.Client;
using QuaneRel.Db.Model.BuffSettings;
using System.Collections.Generic;
using System.Linq;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs
{
    public class HeroBuffController
    {
        private readonly List<BasicBuffController> _buffsList = new List<BasicBuffController>();

        public IBasicBuffController CreateController([NotNull] ActorBuff args, [NotNull] Hero owner, int sourceAbilityId)
        {
            var buff = BasicBuffController.Create(args.SharedSettings, owner, sourceAbilityId);
            _buffsList.Add(buff);
            return buff;
        }

        public void ActivateBuff([NotNull]ActorBuff args, string description = null)
        {
            // If no inactive controller has these settings, nothing happens, so CreateController
            // must run first.
            var buff = _buffsList.Where(c => !c.IsActive).FirstOrDefault(candidate => candidate.SharedSettings.Equals(args.SharedSettings));

            if (buff == null)
            {
                return;
            }
            // A null description is stored as an empty string.
            buff.Description = description ?? string.Empty;
            buff.Activate();
        }

        public void DeactivateBuff([NotNull] ActorBuff args)
        {
            var buff = _buffsList.Where(c => c.IsActive).FirstOrDefault(candidate => candidate.SharedSettings.Equals(args.SharedSettings));
            if(buff == null)
            {
                return;
            }
            _buffsList.Remove(buff);
            buff.Deactivate();
        }

        /// <summary>
        /// Для отладки сделать общественным
        /// </summary>
        public IBasicBuffController GetBuffController([CanBeNull] BasicBuffSettings buffSettings) {
           // Matches regardless of IsActive and returns null when no controller has these
           // settings.
           return _buffsList.Find(buff => buff.SharedSettings.Equals(buffSettings));
        }
    }
}
