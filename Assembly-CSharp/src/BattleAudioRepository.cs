/*
 * Declares the battle sound names. BattleAudioRepository adds nothing to AudioRepository.
 * BattleSound's static constructor fills clipNamesByType with an empty "Select type..."
 * placeholder and a "Battle" key listing every Battle enum name in declaration order, None
 * included; AudioManager's battle source loads its repository under that same Battle name.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class BattleAudioRepository : AudioRepository
{

}

[System.Serializable]
public class BattleSound
{
    public static readonly Dictionary<string, List<string>> clipNamesByType;

    static BattleSound()
    {
        clipNamesByType = new Dictionary<string, List<string>>();

        clipNamesByType.Add("Select type...", new List<string>());
        clipNamesByType.Add(typeof(Battle).Name, new List<string>(Enum.GetNames(typeof(Battle))));
    }

    public enum Battle
    {
        RespawnCountDown,
        AlertEndMatch,
        BattleBegunVO,
        CountDownVO,
        GameIsOverVO,
        TimeIsRunningOutVO,
        TeamLosesVO,
        TeamWinsVO,
        PickUpCoin,
        PickUpGem,
        PickUpSpeed,
        PickUpStar,
        PickUpAttack,
        PickUpDefence,
        PickUpEnergy,
        PickUpLife,
        Revenge,
        FirstBlood,
        DoubleKill,
        TripleKill,
        OneShot,
        AssistKill,

        None
    }
}
