/*
 * Builds and caches the selectable badge parts from sprite sheets loaded through
 * SpriteSheetRepository.Instance. Each getter fills its own private list on first use and then
 * returns that same list, so every caller shares and can change one instance. Bases pair each
 * frame sprite with two pattern sprites chosen by the frame's position in the sheet. Ornaments and
 * blazons are picked by name prefix from the first sheet only. The serialized Badges and Colors
 * lists are asset data and are not touched by these getters.
 */
using System.Collections.Generic;
using UnityEngine;
using QuaneRel.Context;
using QuaneRel;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer;

[System.Serializable]
public class BadgesRepository : ScriptableObject
{
    public List<Badge> Badges;
    public List<Color> Colors;

    /// <summary>
    /// These are lazy caches, and an empty list counts as not yet filled, so a sheet with no
    /// matching sprites is reloaded on every call.
    /// </summary>
    private List<Base> _bases;
    private List<Ornament> _ornaments;
    private List<Blazon> _blazons;

    public List<Base> GetAllBases()
    {
        if ( _bases != null && _bases.Count > 0 )
            return _bases;
        _bases = new List<Base>();
        var badgesPart1 = SpriteSheetRepository.Instance.GetAllSpritesFromSheet("UI/OrdenBadges/badges_part1");
        var badgesPart2 = SpriteSheetRepository.Instance.GetAllSpritesFromSheet("UI/OrdenBadges/badges_part2");
        var allSprites = new List<Sprite>();
        for ( int i = 0; i < badgesPart1.Count; i++ )
        {
            if ( badgesPart1[i].name.StartsWith("frame") )
                allSprites.Add(badgesPart1[i]);
        }
        // Frames are numbered by their order in the first sheet, starting at 1. With three frames,
        // the third base gets pattern3_shape1 and pattern3_shape2. Each pattern is looked up in
        // the first sheet and then in the second; if neither sheet has it, its Sprite stays null.
        for ( int i = 1; i <= allSprites.Count; i++ )
        {
            var primaryPatternName = $"pattern{i}_shape1";
            var secondaryPatternName = $"pattern{i}_shape2";
            var pattern1 = new Pattern
            {
                Sprite = badgesPart1.Find(s => s.name.Equals(primaryPatternName)),
                Color = Color.white,
            };
            if ( pattern1.Sprite == null )
                pattern1.Sprite = badgesPart2.Find(s => s.name.Equals(primaryPatternName));
            var pattern2 = new Pattern
            {
                Sprite = badgesPart1.Find(s => s.name.Equals(secondaryPatternName)),
                Color = Color.white,
            };
            if ( pattern2.Sprite == null )
                pattern2.Sprite = badgesPart2.Find(s => s.name.Equals(secondaryPatternName));

            var badgeBase = new Base(allSprites[i - 1], pattern1, pattern2);
            _bases.Add(badgeBase);
        }
        return _bases;
    }

    public List<Ornament> GetAllOrnaments()
    {
        if ( _ornaments != null && _ornaments.Count > 0 )
            return _ornaments;
        _ornaments = new List<Ornament>();
        var loadedSprites = SpriteSheetRepository.Instance.GetAllSpritesFromSheet("UI/OrdenBadges/badges_part1");
        for ( int i = 0; i < loadedSprites.Count; i++ )
        {
            if ( loadedSprites[i].name.StartsWith("ornament") )
            {
                var ornament = new Ornament { Sprite = loadedSprites[i], Color = Color.white };
                _ornaments.Add(ornament);
            }
        }
        return _ornaments;
    }

    public List<Blazon> GetAllBlazons()
    {
        if ( _blazons != null && _blazons.Count > 0 )
            return _blazons;
        _blazons = new List<Blazon>();
        var loadedSprites = SpriteSheetRepository.Instance.GetAllSpritesFromSheet("UI/OrdenBadges/badges_part1");
        for ( int i = 0; i < loadedSprites.Count; i++ )
        {
            if ( loadedSprites[i].name.StartsWith("blazon") )
            {
                var blazon = new Blazon { Sprite = loadedSprites[i], Color = Color.white };
                _blazons.Add(blazon);
            }
        }
        return _blazons;
    }
}
