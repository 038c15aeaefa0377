/*
 * Keeps a static reference to the background-music player, which plays a random clip from BGSounds
 * or a named clip from Resources. Awake leaves the AudioSource disabled unless MusicOn is set and
 * this component is enabled; in that case it starts a random clip at once.
 */
using System.Collections;

using UnityClient;

using UnityEngine;

public class BackgroundSource : MonoBehaviour
{
    public static BackgroundSource Instance;
    public AudioClip[] BGSounds;
    private AudioSource audio;
    void Awake()
    {
        Instance = this;
        audio = GetComponent<AudioSource>();
        audio.enabled = false;
        if (SettingsDataSerializer.Instance.SettingsData.MusicOn && enabled)
        {
            audio.enabled = true;
            PlaySound();
        }

    }

    void Start()
    {
    }

    public void ReduceVolume()
    {
        StartCoroutine(ReduceSoundVolume());
    }


    /// <summary>
    /// Lowers the volume by 0.1 at each frame end while it is at least 0.2, so from full volume it
    /// ends near 0.1.
    /// </summary>
    IEnumerator ReduceSoundVolume()
    {
        while (audio.volume >= 0.2f)
        {
            audio.volume -= 0.1f;
            yield return new WaitForEndOfFrame();
        }
    }

    public void PlaySound(bool oneShot = true)
    {
        if (BGSounds.Length > 0 )
        {
            if (oneShot)
            {
                audio.PlayOneShot(BGSounds[Random.Range(0, BGSounds.Length)]);
            }
            else
            {
                audio.clip = BGSounds[Random.Range(0, BGSounds.Length)];
                audio.Play();
            }
        }
    }

    public void StopPlaying()
    {
        audio.Stop();
    }

    /// <summary>
    /// Unlike the random-clip overload, this checks MusicOn itself and stops current playback
    /// first. A path that loads no clip leaves the source silent.
    /// </summary>
    public void PlaySound(string resourse)
    {
        if (SettingsDataSerializer.Instance.SettingsData.MusicOn)
        {
            audio.Stop();
            var clip = Resources.Load<AudioClip>(resourse);
            if (clip != null)
                audio.PlayOneShot(clip);
        }
    }

    void OnDestroy()
    {
        Instance = this;
    }
}
