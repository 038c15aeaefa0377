using UnityEngine;

namespace UnityClient.Heroes.AnimatorListeners
{
    /// <summary>
    /// Animator event listener on a hero in the menu.
    /// </summary>
    public class IdleHeroAnimatorListener : MonoBehaviour
    {
    }
}
