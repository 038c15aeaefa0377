using UnityEngine;

namespace Match.TextCallbacks
{
    /// <summary>
    /// One pooled on-screen notice, placed by TextCallbackQueue.
    /// </summary>
    public interface ITextCallback
    {
        Vector3 LocalPosition { get; set; }

        /// <summary>
        /// The pool the notice returns to on release; set when the pool hands it out.
        /// </summary>
        TextCallbackPool Pool { get; set; }

        void HandleGet();

        void HandleRelease();
    }
}
