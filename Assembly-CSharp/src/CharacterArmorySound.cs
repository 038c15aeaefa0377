/*
 * Lists armory sound names for nine character classes. The static constructor fills
 * clipNamesByType once, before first use, with an empty "Select type..." entry and one entry per
 * nested enum. Each entry is keyed by the enum's type name, such as ArcherArmory, and holds its
 * Enum.GetNames list. Every enum ends with Tap and Win after its item names.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class CharacterArmorySound
{
    public static readonly Dictionary<string, List<string>> clipNamesByType;

    /// <summary>
    /// An enum declared below but not added here never appears in clipNamesByType.
    /// </summary>
    static CharacterArmorySound()
    {
        clipNamesByType = new Dictionary<string, List<string>>();

        // The placeholder key comes first and maps to an empty list, so a lookup on it yields no
        // clip names.
        clipNamesByType.Add("Select type...", new List<string>());
        clipNamesByType.Add(typeof(ArcherArmory).Name, new List<string>(Enum.GetNames(typeof(ArcherArmory))));
        clipNamesByType.Add(typeof(HunterArmory).Name, new List<string>(Enum.GetNames(typeof(HunterArmory))));
        clipNamesByType.Add(typeof(MageArmory).Name, new List<string>(Enum.GetNames(typeof(MageArmory))));
        clipNamesByType.Add(typeof(MonkArmory).Name, new List<string>(Enum.GetNames(typeof(MonkArmory))));
        clipNamesByType.Add(typeof(NecromancerArmory).Name, new List<string>(Enum.GetNames(typeof(NecromancerArmory))));
        clipNamesByType.Add(typeof(PaladinArmory).Name, new List<string>(Enum.GetNames(typeof(PaladinArmory))));
        clipNamesByType.Add(typeof(PriestArmory).Name, new List<string>(Enum.GetNames(typeof(PriestArmory))));
        clipNamesByType.Add(typeof(RogueArmory).Name, new List<string>(Enum.GetNames(typeof(RogueArmory))));
        clipNamesByType.Add(typeof(WarriorArmory).Name, new List<string>(Enum.GetNames(typeof(WarriorArmory))));
    }

    /// <summary>
    /// Enum.GetNames returns these names in value order, which matches declaration order because no
    /// values are assigned; reordering changes both the list and the underlying integers.
    /// </summary>
    public enum ArcherArmory
    {
        Arrows,
        Body,
        Bow,
        Eagleeye,
        Gloves,
        Mask,
        Shoes,
        Tap,
        Win 
    }

    public enum HunterArmory
    {
        Armor,
        Cloak,
        Crossbow,
        Shoes,
        Survival,
        Bolts,
        Gloves,
        Tap,
        Win
    }

    public enum MageArmory
    {
        Body,
        Book,
        Magic,
        Pin,
        Ring,
        Shoes,
        Staff,
        Tap,
        Win
    }

    public enum MonkArmory
    {
        Belt,
        Body,
        Faith,
        Gloves,
        Shoes,
        Stick,
        Prayerbeads,
        Tap,
        Win
    }

    public enum NecromancerArmory
    {
        Body,
        Gloves,
        Malison,
        Medalion,
        Shoes,
        Skull,
        Scythe,     
        Tap,
        Win
    }

    public enum PaladinArmory
    {
        Armor,
        Boots,
        Endurance,
        Hammer,
        Helmet,
        Shield,
        Gloves,
        Tap,
        Win
    }

    public enum PriestArmory
    {
        Armor,
        Cloak,
        Gloves,
        Heal,
        Hood,
        Mace,
        Shoes,
        Tap,
        Win
    }

    public enum RogueArmory
    {
        Belt,
        Cloak,
        Daggers,
        Earring,
        Gloves,
        Shadow,
        Boots,
        Tap,
        Win
    }

    public enum WarriorArmory
    {
        Body,
        Charisma,
        Gloves,
        Legs,
        Shoes,
        Shoulders,
        Sword,
        Tap,
        Win

    }
}
