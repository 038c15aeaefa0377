// Stand-in for the engine's audio: sources keep their settings and play for the clip's length, no sound is made.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1
    }

    /// <summary>
    /// Only part of Unity's AudioSource: no mute, time or outputAudioMixerGroup here.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private float _playFrom;
        private float _playUntil = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }

        public bool isPlaying
        {
            get { return clip != null && _playUntil >= 0f && Time.time >= _playFrom && (loop || Time.time < _playUntil); }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            _playFrom = Time.time + delay;
            _playUntil = _playFrom + (clip == null ? 0f : clip.length / Math.Abs(pitch == 0f ? 1f : pitch));
        }

        // a one-shot plays over the source's own clip and changes none of its state
        public void PlayOneShot(AudioClip clip)
        {
        }

        public void Stop()
        {
            _playUntil = -1f;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// Empty in this stub, unlike Unity's AudioMixer, which has SetFloat and GetFloat.
    /// </summary>
    public class AudioMixer : Object
    {
    }

    public class AudioMixerGroup : Object
    {
    }
}
