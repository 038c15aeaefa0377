/*
 * Keeps particle effects in two lists, available and in use. UnityParticle instances register
 * themselves through AddParticle, GetParticleByName moves a match to the in-use list, and
 * ReleaseParticle moves it back. The static Instance points at the live pool between Awake and
 * OnDestroy.
 */
namespace UnityClient.AbilitySystem
{
	using System.Collections.Generic;
	using UnityEngine;
	using Logger = SimpleLogger.Logger;

	public class ParticlesPool : MonoBehaviour
	{
		public static ParticlesPool Instance;

		private int _maxSize;

		private readonly List<UnityParticle> _available = new List<UnityParticle>();
		private readonly List<UnityParticle> _inUse = new List<UnityParticle>();

		public int MaxSize
		{
			get { return _maxSize; }
		}

		private void Awake()
		{
			Instance = this;
			// Counts only the particles already added when this Awake runs.
			_maxSize = _available.Count;
		}

		internal void AddParticle(UnityParticle particle)
		{
			_available.Add(particle);
		}

		public UnityParticle GetParticleByName(string particleName)
		{
			Logger.Log("Try to get particle of ability " + particleName.ToLower());
			// Only the requested name is lowercased, so pooled objects need lowercase names to
			// match. A request for "Fireball" looks for "fireball". A miss logs an error and
			// returns null.
			UnityParticle particle = _available.Find(a => a.name.Equals(particleName.ToLower()));
			if (particle != null)
			{
				_inUse.Add(particle);
				_available.Remove(particle);
				Logger.Log("Get particle of ability " + particleName.ToLower());
			}
			else
			{
				UnityEngine.Debug.LogError("Particle " + particleName.ToLower() + " doesn't exist");
			}

			return particle;
		}

		public void ReleaseParticle(UnityParticle particle)
		{
			_available.Add(particle);
			_inUse.Remove(particle);
		}

		void OnDestroy()
		{
			Instance = null;
		}
	}
}
