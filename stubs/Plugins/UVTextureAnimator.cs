// Stand-in for the effects pack's UVTextureAnimator: holds whether the sprite-sheet animation runs; nothing is drawn here.
using UnityEngine;

public class UVTextureAnimator : MonoBehaviour
{
    public bool Enabled { get; set; } = true;
}
