/*
 * Holds reward particle effects for this object. Each name given to AddParticles is loaded from
 * the LeagueRewardVFX resources folder and instantiated. The first ParticleSystem found is
 * reparented here at the prefab's own position, and all of that instance's systems are kept as one
 * group. Play starts every stored group, and Clear stops, clears and destroys them, then empties
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeagueRewardVFXHandler : MonoBehaviour
{
    public static LeagueRewardVFXHandler Instance;
    private Transform _cachedTr;

    private readonly List<ParticleSystem[]> _allParticles = new List<ParticleSystem[]>();

    private void Awake()
    {
        // Instance points to whichever handler woke last.
        Instance = this;
        _cachedTr = GetComponent<Transform>();
    }

    public void AddParticles(string name)
    {
        GameObject obj = null;
        obj = Resources.Load("LeagueRewardVFX/" + name, typeof (GameObject)) as GameObject;
        var position = obj.transform.position;
        var newObject = Instantiate(obj);
        var particles = newObject.GetComponentsInChildren<ParticleSystem>();

        if (particles.Length > 0)
        {
            particles[0].transform.SetParent(_cachedTr, false);
            particles[0].transform.localPosition = position;
            _allParticles.Add(particles);
        }
    }

    public void Play()
    {
        foreach (ParticleSystem[] particleSystems in _allParticles)
        {
            foreach (var particles in particleSystems)
            {
                particles.Play();
            }
        }
    }

    public void Clear()
    {
        for (var index = 0; index < _allParticles.Count; index++)
        {
            for (var i = 0; i < _allParticles[index].Length; i++)
            {
                var population = _allParticles[index][i];
                population.Stop();
                population.Clear();
                // Each system's GameObject is destroyed, so the list is emptied afterwards to drop
                // the destroyed references.
                Destroy(population.gameObject);
            }
        }

        _allParticles.Clear();
    }
}
