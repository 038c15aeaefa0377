/*
 * Collects achievement ids with a progress value until other code reads ReadyForSubmitAhievements
 * and submits them. Adding keeps the first progress stored for an id and ignores later values
 * until that id is removed or Clear empties the map. RestoreAllAchievements rebuilds entries from
 * a user's stored state and prefixes each id with the app's bundle identifier.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities;
using SimpleLogger;
using UnityEngine;
using Logger = SimpleLogger.Logger;

//Helper class for storing ready for submit achievements
public class AchievementHandler
{
    private readonly Dictionary<string, float> _readyForSubmitAhievements = new Dictionary<string, float>();

    public AchievementHandler()
    {
    }

    /// <summary>
    /// Returns the live dictionary itself, so callers that edit it change this handler's state
    /// directly.
    /// </summary>
    public Dictionary<string, float> ReadyForSubmitAhievements
    {
        get { return _readyForSubmitAhievements; }
    }


    /// <summary>
    /// Returns true only when the id was new. A duplicate id returns false and keeps the earlier
    /// progress, even if the new value is higher.
    /// </summary>
    public bool AddAhievementForSubmit(string achievementId, float progress)
    {
        if (!_readyForSubmitAhievements.ContainsKey(achievementId))
        {
            _readyForSubmitAhievements.Add(achievementId, progress);
            return true;
        }

        return false;
    }

    public bool RemoveAhievementForSubmit(string achievementId)
    {
        if (_readyForSubmitAhievements.ContainsKey(achievementId))
        {
            _readyForSubmitAhievements.Remove(achievementId);
            return true;
        }

        return false;
    }

    public void RestoreAllAchievements(User user)
    {
        var bundleId = Application.bundleIdentifier;

        if (user.FacebookId.GetValueOrDefault() != 0)
            AddAhievementForSubmit(bundleId + ".facebookloggedin", 100);

        var isAbility2ndSlotOpened = false;
        var isAbility3rdSlotOpened = false;
        int commonKills = 0;
        foreach (var character in user.Characters)
        {
            if (character.PublicInfo.TotalBattles > 0)
            {
                AddAhievementForSubmit(bundleId + ".buy_" + character.PublicInfo.Class.Name.ToLower(),
                    100f);
            }
            // Kills and one-shots of every character both count toward one shared kill total.
            commonKills = commonKills + character.PublicInfo.Kills + character.PublicInfo.OneShots;
        }
        // Caps the total to the 0–100 progress range: 40 kills plus 75 one-shots gives 115, which
        // is submitted as 100.
        float killsProgress = Mathf.Clamp(commonKills, 0, 100);
        Logger.Log<AchievementHandler>("AchievementHandler -> RestoreAllAchievements, totalBattles = " + user.TotalBattles +
                                ", commonKills = " + commonKills + ", killsProgress = " + killsProgress);

        AddAhievementForSubmit(bundleId + ".kill_100_enemies", killsProgress);

        if (user.GuildId != null)
            AddAhievementForSubmit(bundleId + ".createorjoinclan", 100);

        if (isAbility2ndSlotOpened)
            AddAhievementForSubmit(bundleId + ".second_ability_slot_unlocked", 100);

        if (isAbility3rdSlotOpened)
            AddAhievementForSubmit(bundleId + ".third_ability_slot_unlocked", 100);

        if (user.TotalBattles > 0)
            AddAhievementForSubmit(bundleId + ".first_battle", 100);
    }

    public void Clear()
    {
        _readyForSubmitAhievements.Clear();
    }
}
