/*
 * Converts between the Sprite-based Badge and the name-based BadgeJSON used for storage. Writing
 * reduces each part to its sprite name and rounded RGB values, and reading looks the names up
 * through BadgeUtils.Instance.GetBadgePartByName. Pattern names get a folder-like prefix that the
 * reader strips again. A missing premium sprite becomes an empty string and comes back as null.
 */
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Json;
using QuaneRel;
using QuaneRel.Utils;
using System;
using UnityEngine;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer.Extensions
{
    public static class BadgeExtensions
    {
        /// <summary>
        /// Expects the frame, both pattern sprites and the ornament and blazon sprites to be set;
        /// if any of them is null, this throws NullReferenceException. Only Premium may be null.
        /// </summary>
        public static BadgeJSON ToBadgeJSON( this Badge badge )
        {
            // Adds the text before the first underscore as a prefix, so pattern3_shape1 becomes
            // pattern3/pattern3_shape1.
            string pattern1SpriteName = badge.Pattern1.Sprite.name.Split('_')[0] + "/" + badge.Pattern1.Sprite.name;
            string pattern2SpriteName = badge.Pattern2.Sprite.name.Split('_')[0] + "/" + badge.Pattern2.Sprite.name;
            PatternJSON pattern1 = new PatternJSON
            {
                Sprite = pattern1SpriteName,
                Color = badge.Pattern1.Color.ToColorJSON()
            };
            PatternJSON pattern2 = new PatternJSON
            {
                Sprite = pattern2SpriteName,
                Color = badge.Pattern2.Color.ToColorJSON()
            };
            var badgeBase = new BaseJSON(
                badge.Frame.name,
                pattern1,
                pattern2);
            var ornament = new OrnamentJSON
            {
                Sprite = badge.Ornament.Sprite.name,
                Color = badge.Ornament.Color.ToColorJSON()
            };
            var blazon = new BlazonJSON
            {
                Sprite = badge.Blazon.Sprite.name,
                Color = badge.Blazon.Color.ToColorJSON()
            };
            var premiumBadgeName = badge.Premium != null ? badge.Premium.name : string.Empty;
            var data = new BadgeJSON(
                badgeBase,
                ornament,
                blazon,
                premiumBadgeName);
            return data;
        }

        public static Badge ToBadge( this BadgeJSON badgeJSON )
        {
            // Frame, ornament, blazon and premium are looked up by their plain names. Pattern
            // names keep only the part after the first slash, which undoes the prefix added in
            // ToBadgeJSON.
            var frame = BadgeUtils.Instance.GetBadgePartByName(badgeJSON.Frame);
            var pattern1 = new Pattern
            {
                Sprite = BadgeUtils.Instance.GetBadgePartByName(badgeJSON.Pattern1.Sprite.Split('/')[1]),
                Color = badgeJSON.Pattern1.Color.ToColor()
            };
            var pattern2 = new Pattern
            {
                Sprite = BadgeUtils.Instance.GetBadgePartByName(badgeJSON.Pattern2.Sprite.Split('/')[1]),
                Color = badgeJSON.Pattern2.Color.ToColor()
            };
            var b = new Base(frame, pattern1, pattern2);
            var o = new Ornament
            {
                Sprite = BadgeUtils.Instance.GetBadgePartByName(badgeJSON.Ornament.Sprite),
                Color = badgeJSON.Ornament.Color.ToColor()
            };
            var bl = new Blazon
            {
                Sprite = BadgeUtils.Instance.GetBadgePartByName(badgeJSON.Blazon.Sprite),
                Color = badgeJSON.Blazon.Color.ToColor()
            };
            var premiumFrame = string.IsNullOrEmpty(badgeJSON.Premium)
                ? null
                : BadgeUtils.Instance.GetBadgePartByName(badgeJSON.Premium);
            var badge = new Badge(b, o, bl, premiumFrame);
            return badge;
        }

        public static ColorJSON ToColorJSON( this Color color )
        {
            // Alpha is dropped and each channel is rounded to two decimals, so 0.4567 is stored as
            // 0.46.
            var colorJSON = new ColorJSON(
                (float)Math.Round(color.r, 2),
                (float)Math.Round(color.g, 2),
                (float)Math.Round(color.b, 2));
            return colorJSON;
        }

        public static Color ToColor( this ColorJSON color )
        {
            // The three-argument constructor sets alpha to 1, so a translucent colour comes back
            // opaque.
            var unityColor = new Color(color.R, color.G, color.B);
            return unityColor;
        }
    }
}
