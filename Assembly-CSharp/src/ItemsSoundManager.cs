using UnityClient;
using UnityEngine;

/// <summary>
/// Represents an item sound manager.
/// </summary>
public class ItemsSoundManager : MonoBehaviour
{
    public static ItemsSoundManager Instance;
    private AudioSource audio;

    private void Awake()
    {
        // The last instance to run Awake becomes the global one.
        Instance = this;
        audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Plays the sound.
    /// </summary>
    /// <param name="resourse">Resourse of the sound to be played.</param>
    public void PlaySound(string resourse)
    {
        if (UnityClient.SettingsDataSerializer.Instance.SettingsData.SoundOn)
        {
            // Stop runs before the clip is loaded, so a missing resource still silences the
            // source.
            audio.Stop();
            AudioClip clip = Resources.Load<AudioClip>(resourse);
            if (clip != null)
            {
                audio.PlayOneShot(clip);
            }
        }
    }
}
