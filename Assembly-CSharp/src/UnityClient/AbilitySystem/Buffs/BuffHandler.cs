/*
 * Tracks the BasicBuffs currently shown on one hero, keyed by the server ActorBuff that caused
 * each one. ActivateBuff builds a buff through the factory for the owner set by SetOwner, replaces
 * any buff already held under the same key and raises OnBuffActivated. DeactivateBuff deactivates
 * the buff, forgets it and reports it, and ignores keys that have no entry.
 */
using QuaneRel.Client;
using System.Collections.Generic;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;

namespace UnityClient.AbilitySystem.Buffs
{
    public class BuffHandler : IDestoyable
    {
        private readonly BuffFactory _factory;
        private readonly Dictionary<ActorBuff, BasicBuff> _activeBuffs = new Dictionary<ActorBuff, BasicBuff>();
        private Hero _owner;

        public event System.Action<BasicBuff> OnBuffActivated;
        public event System.Action<BasicBuff> OnBuffDeactivated;

        public BuffHandler(BuffFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Must be called before ActivateBuff, because the factory receives this owner.
        /// </summary>
        public void SetOwner(Hero owner)
        {
            _owner = owner;
        }

        public void ActivateBuff(ActorBuff buff)
        {
            SimpleLogger.Logger.Log(buff.SharedSettings.Name);
            var basicBuff = _factory.Create(buff, _owner);
            if (basicBuff == null)
            {
                return;
            }
            if (_activeBuffs.ContainsKey(buff))
            {
                DeactivateBuff(buff);
            }
            basicBuff.Activate();
            // Activating the same ActorBuff again first deactivates the earlier instance, which
            // the new one then replaces.
            _activeBuffs.Add(buff, basicBuff);
            if (OnBuffActivated != null)
            {
                OnBuffActivated(basicBuff);
            }
        }

        public void DeactivateBuff(ActorBuff buff)
        {
            SimpleLogger.Logger.Log(buff.SharedSettings.Name);
            if (_activeBuffs.ContainsKey(buff))
            {
                var basicBuff = _activeBuffs[buff];
                basicBuff.Deactivate();
                // Removed before OnBuffDeactivated is raised, so listeners see that the handler no
                // longer holds the buff.
                _activeBuffs.Remove(buff);
                if (OnBuffDeactivated != null)
                {
                    OnBuffDeactivated(basicBuff);
                }
            }
        }
        public void Destroy()
        {
        }
    }
}
