/*
 * Plays clips on one AudioSource, finding them in a Repository by the name of an enum member of T.
 * PlaySound first checks the music or sound setting on AudioManager and the distance from the
 * AudioManager's position. It then picks a clip and either replaces the source's clip or layers a
 * one-shot over it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
public class CustomAudioSource<T> : ICustomSource
{
    private AudioSource _source;
    private Repository _repository;
    private string _repositoryId = "empty";
    private List<AudioClip> clips;
    private AudioClip clip;
    /// <summary>
    /// Sounds from sources farther than this many units from the AudioManager's transform are
    /// skipped.
    /// </summary>
    public float maxSoundDistance = 12;

    public CustomAudioSource(AudioSource source, Repository repository, int instanceId, string repositoryId, AudioMixerGroup group = null)
    {
        _source = source;
        _repository = repository;
        _repositoryId = repositoryId;
        InstanceId = instanceId;
    }

    public int InstanceId { get; private set; }

    public string RepositoryId
    {
        get { return _repositoryId; }
    }

    public float SourceVolume
    {
        get
        {
            return _source != null ? _source.volume : 0;
        }

        set
        {
            if (_source != null)
            {
                _source.volume = value;
            }
        }
    }

    public float ClipLengt
    {
        get
        {
            if (_source != null && _source.clip != null)
            {
                return _source.clip.length;
            }
            return 0;
        }
    }

    public bool IsLoop
    {
        get { return _source != null && _source.loop; }
        set
        {
            if (_source != null)
            {
                _source.loop = value;
            }
        }
    }

    public bool IsPlaying
    {
        get { return _source.isPlaying; }
    }

    public System.Type GetSourceType()
    {
        return typeof(T);
    }

    public void PlaySound(T soundId, bool randomSound = false, int soundNumber = -1, bool playOneShoot = false, bool forcePlay = false)
    {
        // MapMusic ids follow the music setting; every other id follows the sound setting, which
        // forcePlay overrides.
        if (soundId is MapSound.MapMusic)
        {
            if (!AudioManager.Instance.IsPlayMusic)
            {
                return;
            }
        }
        else
        {
            if (!AudioManager.Instance.IsPlaySounds.Value && !forcePlay)
            {
                return;
            }
        }

        if (_source == null || _repository == null)
        {
            return;
        }
        if ((AudioManager.Instance.transform.position - _source.transform.position).magnitude > maxSoundDistance)
            return;

        // Clips are keyed by the enum member name, so MenuSound.UI.Click looks up the item whose
        // soundType is "Click".
        clips = _repository.GetClipsByName(System.Enum.GetName(typeof(T), soundId));
        // Example: with 3 clips, a soundNumber of 3 or more returns without playing, while -1
        // falls through to the first clip unless a random pick applies.
        if (clips == null || clips.Count == 0 || soundNumber >= clips.Count)
        {
            return;
        }

        // A random pick needs at least two clips and takes precedence over soundNumber.
        if (randomSound && clips.Count > 1)
        {
            int randoomNumber = Random.Range(0, clips.Count);
            clip = clips[randoomNumber];
        }
        else if (soundNumber != - 1 && clips.Count > soundNumber)
        {
            clip = clips[soundNumber];
        }
        else
        {
            clip = clips[0];
        }

        if (clip == null)
        {
            return;
        }
        // PlayOneShot leaves the current clip playing; otherwise the source's clip is replaced and
        // restarted.
        if (playOneShoot)
        {
            _source.PlayOneShot(clip);
        }
        else
        {
            _source.clip = clip;
            _source.Play();
        }
    }

    /// <summary>
    /// Plays clip number channel of the sound; a clip that does not loop is layered over what the
    /// source is playing, so several channels sound together.
    /// </summary>
    public void PlaySound(T soundId, bool loop, int channel)
    {
        IsLoop = loop;
        PlaySound(soundId, soundNumber: channel, playOneShoot: !loop);
    }

    public void StopPlay()
    {
        if (_source != null)
        {
            _source.Stop();
        }
    }

    public void Destroy()
    {
        StopPlay();
        if (_source != null)
        {
            // Removes the AudioSource component and drops the repository, so later PlaySound calls
            // return early.
            Object.Destroy(_source);
            _repository = null;
        }
    }
}
