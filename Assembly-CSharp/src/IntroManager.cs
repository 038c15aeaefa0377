/*
 * Starts an intro by playing the "characters" Animator state together with the camera Animation,
 * and stops it by switching the Animator to "Empty".
 */
using UnityEngine;

public class IntroManager : MonoBehaviour
{
    public Animator Characters;
    public Animation CameraAnimation;

    public void Play()
    {
        Characters.Play("characters");
        CameraAnimation.Play();
    }

    public void Stop()
    {
        Characters.Play("Empty");
        CameraAnimation.Stop();
    }

    public float EntireTime
    {
        get
        {
            // Fixed length in seconds, not read from either clip.
            return 65f;
        }
    }
}
