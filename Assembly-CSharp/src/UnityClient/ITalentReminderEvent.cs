/*
 * Event for updates to a hero's unlocked talents, carrying an int list and an int.
 */
using System;
using System.Collections.Generic;

namespace UnityClient
{
    public interface ITalentReminderEvent
    {
        event Action<List<int>, int> OnHeroUnlockTalentUpdated;
    }
}
