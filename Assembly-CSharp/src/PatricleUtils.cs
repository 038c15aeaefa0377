/*
 * Extension helpers that play, stop or clear every ParticleSystem in an array; ClearParticles is a
 * plain static method, not an extension.
 */
using UnityEngine;

public static class PatricleUtils
{
    public static void StartParticles(this ParticleSystem[] particles)
    {
        foreach (ParticleSystem particle in particles)
        {
            particle.Play();
        }
    }

    public static void StopParticles(this ParticleSystem[] particles, bool clear = false)
    {
        foreach (ParticleSystem particle in particles)
        {
            particle.Stop();

            if (clear)
            {
                // Clear(true) also clears each system's child systems.
                particle.Clear(true);
            }
        }
    }

    public static void ClearParticles(ParticleSystem[] particles)
    {
        foreach (ParticleSystem particle in particles)
        {
            particle.Clear();
        }
    }
}
