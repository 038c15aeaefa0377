// Stand-in for NData (EZData) Context: the base of every view model that views bind to.
using UnityEngine;

namespace EZData
{
    public class Context
    {
        /// <summary>
        /// The item view this context is shown in, set when a list binding gives it one.
        /// </summary>
        public GameObject BindedGameObject { get; set; }
    }
}
