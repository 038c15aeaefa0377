/*
 * A serializable store of audio clip lists, each kept under a sound type string, with a use
 * counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Repository
{

    [System.Serializable]
    public class RepositoryItem
    {
        [SerializeField]
        public string soundType;
        [SerializeField]
        public List<AudioClip> clips;

        public RepositoryItem( string soundType)
        {
            this.soundType = soundType;
            clips = new List<AudioClip>();
        }
    }

    [SerializeField]
    public string enumType;
    [SerializeField]
    public List<RepositoryItem> sounds;

    public int UseCount { get; set; }

    public List<AudioClip> GetClipsByName(string soundType)
    {
        RepositoryItem temp;

        // Names must match exactly. The first matching item's own list is returned, so callers
        // share the stored list, and null is returned when nothing matches.
        temp = sounds.Find(s => s.soundType == soundType);
        return temp == null ? null : temp.clips;
    }
}
