/*
 * Keeps an ordered list of queueable popups and makes only the front one visible. AddToQueue,
 * AddFirst and RemoveFromQueue each end in HandleQueue. HandleQueue first moves the first
 * PauseHandler in the list to the front. Then, if the front entry differs from CurrentPopup or a
 * switch is forced, it hides the old popup and shows the new one by setting Visible.
 * PlayStylePopup and RemoveMemberFromOrdenPopup call RemoveFromQueue from their ClosePopup, so
 * CloseFirst ends up removing the front entry through them.
 */
using System;
using System.Collections.Generic;
using EZData;
using SimpleLogger;
using UnityClient;
using Logger = SimpleLogger.Logger;

namespace Assets.Scripts.Contexts.MenuContext.Popup
{
    public class PopupQueue : Context, IDisposable
    {
        /// <summary>
        /// Index 0 is the entry that HandleQueue makes visible; the list can hold the same popup
        /// more than once when it was added with mayBeRepeated.
        /// </summary>
        private readonly List<IQueablePopup> queue = new List<IQueablePopup>();
        /// <summary>
        /// The popup whose Visible was last set to true by HandleQueue, or null once the queue has
        /// emptied.
        /// </summary>
        public IQueablePopup CurrentPopup { get; private set; }

        public PopupQueue()
        {

        }

        public bool Contains(IQueablePopup popup)
        {
            return popup != null && queue.Contains(popup);
        }

        /// <summary>
        /// Without mayBeRepeated, a popup already in the list is refused and only logged.
        /// HandleQueue still runs in that case, and it changes nothing while the front entry stays
        /// the same.
        /// </summary>
        public void AddToQueue(IQueablePopup popup, bool mayBeRepeated = false)
        {
            if (popup == null)
            {
                Logger.Log<PopupQueue>("Can't add: NULL");
                return;
            }
            if (!mayBeRepeated)
            {
                if (!queue.Contains(popup))
                {
                    queue.Add(popup);
					Logger.Log<PopupQueue>("Added: " + popup.GetType().Name);
                }
                else
                {
                    Logger.Log<PopupQueue>("Can't add twice: " + popup.GetType().Name);
                }
            }
            else
            {
                queue.Add(popup);
                Logger.Log<PopupQueue>("Added (may be repeated): " + popup.GetType().Name);
            }
            HandleQueue();
        }

        /// <summary>
        /// Moves the given entry to index 0, keeping the order of the rest; null is ignored.
        /// HandleQueue passes an entry it found in the list, so the index lookup succeeds.
        /// </summary>
        void Sort(IQueablePopup popup)
        {
            if (popup == null)
                return;

            int id = queue.FindIndex(p => p == popup);
            var found = queue[id];
            queue.RemoveAt(id);
            queue.Insert(0, found);


        }

        public void AddFirst(IQueablePopup popup)
        {
            if (popup == null)
            {
                Logger.Log<PopupQueue>("Can't add first: NULL");
                return;
            }
            Logger.Log<PopupQueue>("Add first: " + popup.GetType().Name);
            // List.Remove drops one occurrence per call, so the loop clears every copy before the
            // single insert at the front.
            while (queue.Remove(popup))
            {
            }
            queue.Insert(0, popup);
            // Forcing when the popup is already current makes HandleQueue set its Visible to false
            // and then true again. A PauseHandler in the list still gets moved ahead of it.
            HandleQueue(popup == CurrentPopup);
        }

        public void CloseFirst()
        {
            if (queue.Count > 0)
            {
                queue[0].ClosePopup();
            }
        }

        public void RemoveFromQueue(IQueablePopup popup)
        {
            // With no current popup the removal is refused, even when entries are queued.
            if (popup == null || CurrentPopup == null)
            {
                Logger.Log<PopupQueue>("Can't remove - empty popup or empty queue");
                return;
            }
            if (queue.Contains(popup))
            {
				Logger.Log<PopupQueue>("Removed " + popup.GetType().Name);
                queue.Remove(popup);
                // Forced only when another copy of the same popup is now at the front. For
                // example, with [A, A, B] and A current, removing A leaves [A, B], and A is hidden
                // and shown again.
                HandleQueue(queue.Count > 0 && popup == queue[0]);
            }
            else
            {
                Logger.Log<PopupQueue>("Popup is not queued");
            }
        }

        private void HandleQueue(bool forceSwitch = false)
        {
            Logger.Log<PopupQueue>("Handle queue, forced " + forceSwitch + ", length " + queue.Count + ", current " + (CurrentPopup == null ? "NULL" : CurrentPopup.GetType().Name));
            if (queue.Count > 0)
            {
                var pauseHandler = queue.Find(p => p is PauseHandler);
                Sort(pauseHandler);
            
                if (CurrentPopup != queue[0] || forceSwitch)
                {
                    var log = "Content before show";
                    for (int i = 0, l = queue.Count; i < l; ++i)
                    {
                        log += " > " + queue[i].GetType().Name;
                    }
                    Logger.Log<PopupQueue>(log);
                    if (CurrentPopup != null)
                    {
                        CurrentPopup.Visible = false;
                    }
                    CurrentPopup = queue[0];
                    CurrentPopup.Visible = true;
                }
            }
            else
            {
                if (CurrentPopup != null)
                {
                    // CurrentPopup is cleared before Visible goes false, so code reacting to the
                    // hide already sees an empty current slot.
                    var popup = CurrentPopup;
                    CurrentPopup = null;
                    popup.Visible = false;
                }
            }
        }


        /// <summary>
        /// Only the list is cleared; CurrentPopup keeps its reference and no popup's Visible is
        /// changed.
        /// </summary>
        public void Dispose()
        {
            queue.Clear();
        }
    }
}
