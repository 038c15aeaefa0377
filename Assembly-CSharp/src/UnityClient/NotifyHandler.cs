/*
 * Keeps a list of badges without duplicates, so a badge can be recounted by qualifier.
 */
using System.Collections.Generic;
using UnityClient.Common;

namespace UnityClient
{
    /// <summary>
    /// Asks notification badges to recount, one directly or all registered under a qualifier.
    /// </summary>
    public class NotifyHandler
    {
        private readonly List<INotifiable> _notifiables = new List<INotifiable>();

        public void Add(INotifiable notifiable)
        {
            // A second Add of the same object is ignored, so one qualifier call never recounts it
            // twice.
            if (!_notifiables.Contains(notifiable))
            {
                _notifiables.Add(notifiable);
            }
        }

        /// <summary>
        /// Works whether or not the badge was ever added.
        /// </summary>
        public void Notify(INotifiable notifiable)
        {
            notifiable.CheckNotification();
        }

        public void Notify(string qualifier)
        {
            // Loops over a copy, so a CheckNotification that adds to the list does not break the
            // loop.
            foreach (var notifiable in _notifiables.ToArray())
            {
                if (notifiable.Qualifier == qualifier)
                {
                    notifiable.CheckNotification();
                }
            }
        }
    }
}
