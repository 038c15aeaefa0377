// Stand-in for the Mecanim locomotion sample's Locomotion: feeds speed and direction to the animator's parameters.
using UnityEngine;

public class Locomotion
{
    private static readonly int SpeedId = Animator.StringToHash("Speed");
    private static readonly int DirectionId = Animator.StringToHash("Direction");

    private readonly Animator _animator;

    public Locomotion(Animator animator)
    {
        _animator = animator;
    }

    public void Do(float speed, float direction)
    {
        _animator.SetFloat(SpeedId, speed);
        _animator.SetFloat(DirectionId, direction);
    }
}
