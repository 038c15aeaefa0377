/*
 * Builds a client-side BasicBuff for a hero from a server ActorBuff. The buff's name picks a
 * subclass in the Impls namespace by reflection, and plain BasicBuff is used when no subclass
 * matches. The buff's tags supply particle effects from the pool and an animator parameter, and
 * both are passed to whichever constructor is used.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuaneRel.Client;

namespace UnityClient.AbilitySystem.Buffs
{
    public class BuffFactory
    {
        private readonly BuffParticlesPool _buffParticlePool;
        /// <summary>
        /// Reused across calls, so Create resets its length before building each type name.
        /// </summary>
        private readonly StringBuilder _stringBuilder = new StringBuilder();
        public BuffFactory(BuffParticlesPool buffParticlePool)
        {
            _buffParticlePool = buffParticlePool;
        }

        public BasicBuff Create(ActorBuff actorBuff, Heroes.Models.Hero hero)
        {
            var particles = new List<UnityParticle>();
            var buffActivateAnimatorParameter = 0;
            SimpleLogger.Logger.Log("Start creation, " + actorBuff.SharedSettings.Name);
            _stringBuilder.Length = 0;
            Type type = null;
            // For example, the name Agility gives
            // UnityClient.AbilitySystem.Buffs.Impls.AgilityBuff. Without an assembly qualifier,
            // Type.GetType searches only the calling assembly and the core library, and returns
            // null when nothing matches.
            _stringBuilder.Append("UnityClient.AbilitySystem.Buffs.Impls.").Append(actorBuff.SharedSettings.Name).Append("Buff");
            SimpleLogger.Logger.Log("_stringBuilder = " + _stringBuilder);
            type = System.Type.GetType(_stringBuilder.ToString());

            SimpleLogger.Logger.Log("owner = " + hero.PlayerName);
            SimpleLogger.Logger.Log("actorBuff.SharedSettings.Tags.Count = " + actorBuff.SharedSettings.Tags.Count);
            foreach (var tag in actorBuff.SharedSettings.Tags)
            {
                // A tag containing "all" is cut at its first underscore, so stun_all becomes stun;
                // any other tag is used whole.
                var tagPattern = tag.Contains("all") ? tag.Split('_')[0] : tag;
                int parsedAnimatorParameter;
                // Numeric tags set the animator parameter, and the last one wins. Any other tag is
                // looked up as a particle name, and a missing particle is reported only when the
                // buff has a source ability.
                if (!int.TryParse(tagPattern, out parsedAnimatorParameter))
                {
                    var particle = _buffParticlePool.GetParticleByName(tagPattern);
                    if (particle != null)
                    {
                        particles.Add(particle);
                    }
                    else if (actorBuff.SourceAbility != null)
                    {
                        UnityEngine.Debug.LogError(actorBuff.SourceAbility.DbEntity.Name + ", particle = null");
                    }
                }
                else
                {
                    buffActivateAnimatorParameter = parsedAnimatorParameter;
                }
            }

            if (type != null)
            {
                SimpleLogger.Logger.Log("Type = " + type.FullName);
                // The argument order must match the subclass constructor (settings, hero,
                // particles, animator parameter), as every Impls constructor here declares it.
                var args = new object[]
                {actorBuff.SharedSettings, hero, particles.ToArray(), buffActivateAnimatorParameter};
                var basicBuff = (BasicBuff)Activator.CreateInstance(type, args);
                return basicBuff;
            }
            SimpleLogger.Logger.Log("End creation, " + actorBuff.SharedSettings.Name + "particles count = " + particles.Count + ", buffActivateAnimatorParameter = " + buffActivateAnimatorParameter);
            return new BasicBuff(actorBuff.SharedSettings, hero, particles.ToArray(), buffActivateAnimatorParameter);
        }
    }
}
