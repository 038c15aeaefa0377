/*
 * Collects IFlushable objects and flushes them all in one call, after which the list is emptied.
 */
using System.Collections.Generic;
using UnityClient.Unsorted;

namespace UnityClient.Flush
{
    public class FlushHandler
    {
        private readonly List<IFlushable> _flashables = new List<IFlushable>();

        public void AddFlushable(IFlushable flushable)
        {
            _flashables.Add(flushable);
        }

        public void FlushAll()
        {
            foreach (var flashable in _flashables)
            {
                flashable.Flush();
            }
            // Each registered object is flushed once; it must be added again to take part in a
            // later FlushAll.
            _flashables.Clear();
        }
    }
}
