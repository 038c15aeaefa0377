/*
 * Plays each child particle system when AbilityPrefabManager sends Play, then after
 * TimeToReturnAbilityToPull seconds stops them and hands this object back to the manager under its
 * own name, which the manager set to the pool key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityFinisher : MonoBehaviour {
    /// <summary>
    /// Seconds between Play and the return to the pool; WaitForSeconds uses scaled game time.
    /// </summary>
    public int TimeToReturnAbilityToPull = 5;

    List<ParticleSystem> particles;

    // Use this for initialization
    void Start() {
        particles = new List<ParticleSystem>();
        // Children without a ParticleSystem are skipped.
        for (int i = 0; i < transform.childCount; i++) {
            ParticleSystem childParticle = transform.GetChild(i).GetComponent<ParticleSystem>();
            if (childParticle != null) {
                particles.Add(childParticle);
            }
        }
    }

    /// <summary>
    /// Called by name through SendMessage; the return is scheduled before the particles start.
    /// </summary>
    void Play() {
        StartCoroutine(ReturnAbilityToPull());
        if (particles != null) {
            foreach (ParticleSystem particle in particles) {
                particle.Play();
            }
        } else {
            Debug.LogError(" particles = null ");
        }
    }

    IEnumerator ReturnAbilityToPull() {
        yield return new WaitForSeconds(TimeToReturnAbilityToPull);
        if (particles != null) {
            foreach (ParticleSystem particle in particles) {
                particle.Stop();
            }
        }

        AbilityPrefabManager.Instance.AbilityAnimationFinished(name, transform.gameObject);
    }
}
