/*
 * A ParticlesPool subclass that adds no behaviour of its own.
 */
using UnityClient.AbilitySystem;

namespace QuaneRel.Abilities
{
	public class HitParticlesPool : ParticlesPool
	{
		public HitParticlesPool()
		{
		}
	}
}
