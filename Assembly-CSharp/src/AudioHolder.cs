/*
 * Plays a character's one-shot sound effects through the AudioSource on the same object. Footstep
 * sounds go through a child MoveSoundHolder found in Awake. PlayMoveSound compares each new speed
 * with the previous one, so walk or run sounds start only when a speed threshold is crossed.
 */
using UnityClient;
using UnityClient.Heroes.Models;
using UnityEngine;

public class AudioHolder : MonoBehaviour, IAudioHolder
{

    public AudioClip ErrorAudioClip;
    public AudioClip ClapAudioClip;
    public AudioClip[] StrikesAudioClip;
    public AudioClip AttackBlockedAudioClip;
    public AudioClip BackhitAudioClip;
    public AudioClip DieAudioClip;
    public AudioClip HandleDamageAudioClip;
    public AudioClip JumpAudioClip;

    MoveSoundHolder moveSound;

    void Awake()
    {
        moveSound = transform.GetComponentInChildren<MoveSoundHolder>();
    }

    public void PlayError()
    {
        this.GetComponent<AudioSource>().PlayOneShot(ErrorAudioClip);
    }

    public void PlayClap()
    {
        this.GetComponent<AudioSource>().PlayOneShot(ClapAudioClip);
    }

    /// <summary>
    /// The setter discards the value.
    /// </summary>
    public Hero Owner
    {
        set {}
    }

    public void PlayAttackblockedSound()
    {
        this.GetComponent<AudioSource>().PlayOneShot(AttackBlockedAudioClip);
    }

    public void PlayBackhitSound()
    {
        this.GetComponent<AudioSource>().PlayOneShot(BackhitAudioClip);
    }

    public void PlayDieSound()
    {
        this.GetComponent<AudioSource>().PlayOneShot(DieAudioClip);
    }

    public void PlayHandleDamageSound()
    {
        this.GetComponent<AudioSource>().PlayOneShot(HandleDamageAudioClip);
    }

    public void PlayJumpSound()
    {
        this.GetComponent<AudioSource>().PlayOneShot(JumpAudioClip);
    }
    /// <summary>
    /// strikeNumber is 1-based, so strike 1 plays the first clip. Numbers above the array length
    /// play nothing.
    /// </summary>
    public void PlayStrikeSound(int strikeNumber)
    {
        if (strikeNumber <= StrikesAudioClip.Length)
            this.GetComponent<AudioSource>().PlayOneShot(StrikesAudioClip[strikeNumber - 1]);
    }

    private const float WALK = 0.1f;
    private const float RUN = 1f;

    /// <summary>
    /// Speed passed on the previous PlayMoveSound call, starting at 0.
    /// </summary>
    private float _presSpeed;

    /// <summary>
    /// Example: going from 0.5 to 1.5 crosses RUN and starts Run. Dropping from 1.5 to 0.5 hits the
    /// third branch and returns to Walk. Staying at 0.5 matches no branch. Any speed below WALK
    /// sends Stop on every call.
    /// </summary>
    public void PlayMoveSound(float speed)
    {
        if (speed > RUN && _presSpeed <= RUN)
        {
            moveSound.PlayMoveSound(MoveSoundHolder.MoveType.Run);
        }
        else if (speed > WALK && _presSpeed <= WALK)
        {
            moveSound.PlayMoveSound(MoveSoundHolder.MoveType.Walk);
        }
        else if (speed > WALK && speed < RUN && _presSpeed >= RUN)
        {
            moveSound.PlayMoveSound(MoveSoundHolder.MoveType.Walk);
        }
        else if (speed < WALK)
        {
            moveSound.PlayMoveSound(MoveSoundHolder.MoveType.Stop);
        }

        _presSpeed = speed;
    }
}
