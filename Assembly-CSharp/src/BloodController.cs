/*
 * Plays the attached particle system for TimeToStop seconds, then stops it in a coroutine; Play
 * needs Start to have cached the ParticleSystem first.
 */
using System.Collections;
using UnityEngine;

public class BloodController : MonoBehaviour
{
    ParticleSystem blood;
    public float TimeToStop = 1.0f;

    // Use this for initialization
    void Start ()
    {
        blood = GetComponent<ParticleSystem>();
    }


    public void Play()
    {
        blood.Play();
        StartCoroutine(StopInTime(TimeToStop));
    }

    IEnumerator StopInTime(float time)
    {
        yield return new WaitForSeconds(time);
        blood.Stop();
    }
	
}
