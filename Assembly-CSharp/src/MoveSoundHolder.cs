/*
 * Plays looping movement audio on the attached AudioSource by movement kind: walking uses the slow
 * clip, running the fast clip, and stopping halts playback.
 */
using UnityEngine;

public class MoveSoundHolder : MonoBehaviour
{
    public AudioClip FastMoveAudioClip;
    public AudioClip SlowMoveAudioClip;

    public enum MoveType
    {
        Stop,
        Walk,
        Run,
    }

    /// <summary>
    /// While a sound plays, walk or run restarts playback only if the clip differs, so repeated
    /// per-frame calls don't restart the loop. While nothing plays, walk or run sets the clip,
    /// turns looping on and starts it, and Stop does nothing.
    /// </summary>
    public void PlayMoveSound(MoveType type)
    {
        if (GetComponent<AudioSource>().isPlaying)
        {
            switch (type)
            {
                case MoveType.Walk:
                    {
                        if(GetComponent<AudioSource>().clip != SlowMoveAudioClip)
                        {
                            GetComponent<AudioSource>().clip = SlowMoveAudioClip;
                            GetComponent<AudioSource>().Play();
                        }
                        break;
                    }
                case MoveType.Run:
                    {
                        if (GetComponent<AudioSource>().clip != FastMoveAudioClip)
                        {
                            GetComponent<AudioSource>().clip = FastMoveAudioClip;
                            GetComponent<AudioSource>().Play();
                        }
                        break;
                    }
                case MoveType.Stop:
                    {
                        // Looping is cleared here, and the idle branch turns it back on for the
                        // next walk or run.
                        GetComponent<AudioSource>().loop = false;
                        GetComponent<AudioSource>().Stop();
                        break;
                    }
            }
        }
        else
        {
            switch (type)
            {
                case MoveType.Walk:
                    {
                        GetComponent<AudioSource>().clip = SlowMoveAudioClip;
                        GetComponent<AudioSource>().loop = true;
                        GetComponent<AudioSource>().Play();
                        break;
                    }
                case MoveType.Run:
                    {
                        GetComponent<AudioSource>().clip = FastMoveAudioClip;
                        GetComponent<AudioSource>().loop = true;
                        GetComponent<AudioSource>().Play();
                        break;
                    }
            }
        }
    }
}
