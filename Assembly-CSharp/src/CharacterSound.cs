/*
 * Lists character sound names in three groups: Voice, CharacterEffect and MovementEffect. The
 * static constructor keys each group's Enum.GetNames list by the enum's type name, next to an
 * empty "Select type..." placeholder.
 */
using System.Collections.Generic;
using System;

public class CharacterSound
{

    public static readonly Dictionary<string, List<string>> clipNamesByType;
    public static readonly List<string> characterTypes;

    static CharacterSound()
    {
        clipNamesByType = new Dictionary<string, List<string>>();

        clipNamesByType.Add("Select type...", new List<string>());
        clipNamesByType.Add(typeof(Voice).Name, new List<string>(Enum.GetNames(typeof(Voice))));
        clipNamesByType.Add(typeof(CharacterEffect).Name, new List<string>(Enum.GetNames(typeof(CharacterEffect))));
        clipNamesByType.Add(typeof(MovementEffect).Name, new List<string>(Enum.GetNames(typeof(MovementEffect))));

        // characterTypes is a snapshot taken after all four keys are added, so it holds the
        // placeholder as well as the three group names.
        characterTypes = new List<string>(clipNamesByType.Keys);
    }

    public enum Voice
    {
        AttackVoice,
        DamageVoice,
        DeathVoice,
        ChargeVoice
    }

    public enum CharacterEffect
    {
        Attack,
        Death,
        Hit,
        Charge,
        ChargeAttack
    }

    public enum MovementEffect
    {
        Jump,
        MegaJump,
        GroundRun,
        GroundStep,
        StoneRun,
        StoneStep,
        WaterRun,
        WaterStep,
        WoodRun,
        WoodStep
    }
}
