/*
 * Holds a pool name and a pooled flag; allowed once per object and hidden from the Add Component
 * menu.
 */
using UnityEngine;

namespace RENNOTIA
{
    [DisallowMultipleComponent]
    [AddComponentMenu("")]
    public class PoolObject : MonoBehaviour
    {
        public string poolName;
        public bool isPooled;
    }
}
