namespace UnityClient.AbilitySystem
{
	/// <summary>
	/// Pool for buff particles, looked up by buff tag. All behaviour comes from ParticlesPool.
	/// </summary>
	public class BuffParticlesPool : ParticlesPool
	{
	}
}
