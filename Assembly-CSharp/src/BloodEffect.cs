/*
 * Groups the particle systems under one object so they start and stop together. Play and Stop
 * reuse the list cached in Awake, so they must not run before it.
 */
using UnityEngine;

public class BloodEffect : MonoBehaviour {
    private ParticleSystem[] _particles;

    [ContextMenu("Disable PlayOnAwake")]
    public void DisablePlayOnAwake()
    {
        var particles = GetComponentsInChildren<ParticleSystem>();
        foreach (var particle in particles)
        {
            particle.playOnAwake = false;
        }
    }

    void Awake()
    {
        _particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void Play()
    {
        foreach (var particle in _particles){
            particle.Play();
        }
    }

    public void Stop()
    {
        foreach (var particle in _particles)
        {
            particle.Stop();
            // Clearing after Stop removes particles already alive, so the effect vanishes at once
            // instead of fading.
            particle.Clear();
        }
    }
}
