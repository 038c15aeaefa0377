using UnityEngine;

namespace UnityClient.Heroes.AnimatorListeners
{
    /// <summary>
    /// Animator event listener on a hero in a match.
    /// </summary>
    public class MatchHeroAnimatorListener : MonoBehaviour
    {
    }
}
