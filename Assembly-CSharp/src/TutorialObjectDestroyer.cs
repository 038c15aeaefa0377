/*
 * Each frame, once the assigned hero is within about 1.41 units (squared distance under 2), raises
 * Destroyed with itself and destroys its GameObject.
 */
using System;
using UnityEngine;

public class TutorialObjectDestroyer : MonoBehaviour
{
    public event Action<TutorialObjectDestroyer> Destroyed;
    public Transform HeroTransform;

    void Update()
    {
        if (HeroTransform != null && Vector3.SqrMagnitude(transform.position - HeroTransform.position) < 2)
        {
            if (Destroyed != null)
            {
                Destroyed(this);
            }
            Destroy(gameObject);
        }
    }
}
