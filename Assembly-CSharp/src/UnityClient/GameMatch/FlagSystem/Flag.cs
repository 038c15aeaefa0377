using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.GameMatch.FlagSystem
{
    /// <summary>
    /// Flag of one team on a capture-the-flag map. It starts at its base, rides on the hero who
    /// carries it, stays where it is dropped, and goes back to the base when delivered or returned.
    /// </summary>
    public class Flag : MonoBehaviour
    {
        public byte Team;

        private Transform _baseParent;
        private Vector3 _basePosition;

        private void Awake()
        {
            _baseParent = transform.parent;
            _basePosition = transform.position;
        }

        public Vector3 Position
        {
            get { return transform.position; }
        }

        public void HandlePickUp(Hero carrier)
        {
            transform.parent = carrier.Transform.ToUnityTransform();
            transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// The flag stays at the carrier's last position.
        /// </summary>
        public void HandleDrop()
        {
            transform.parent = _baseParent;
        }

        public void HandleDeliver()
        {
            ToBase();
        }

        public void HandleReturn()
        {
            ToBase();
        }

        private void ToBase()
        {
            transform.parent = _baseParent;
            transform.position = _basePosition;
        }
    }
}
