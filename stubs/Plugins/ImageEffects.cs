// Stand-in for the engine's standard assets image effect BlurEffect: a camera component that is switched on and off; nothing is drawn here.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BlurEffect : MonoBehaviour
{
}
