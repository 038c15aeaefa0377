/*
 * Plain data types for a customised badge: a frame, two coloured patterns, an ornament, a blazon
 * and an optional premium sprite. Base bundles the frame and patterns, so a Badge is built from
 * one chosen base plus separate ornament and blazon choices. The part objects are shared by
 * reference, not copied.
 */
using UnityEngine;
using System;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
    [Serializable]
    public class Badge
    {
        public Sprite Frame;
        public Pattern Pattern1;
        public Pattern Pattern2;
        public Ornament Ornament;
        public Blazon Blazon;
        /// <summary>
        /// Null means no premium overlay; the serializer writes it as an empty string, and reading
        /// maps that back to null.
        /// </summary>
        public Sprite Premium;
        /// <summary>
        /// The part constructor does not assign it and the protobuf form does not carry it, so it
        /// is 0 after a round trip through the serializer and deserializer.
        /// </summary>
        public int Index;

        public Badge() { }

        public Badge( Base @base, Ornament ornament, Blazon blazon, Sprite premium )
        {
            Frame = @base.Frame;
            Pattern1 = @base.Pattern1;
            Pattern2 = @base.Pattern2;

            Ornament = ornament;
            Blazon = blazon;
            Premium = premium;
        }
    }

    public class Base
    {
        public Base( Sprite frame, Pattern pattern1, Pattern pattern2 )
        {
            Frame = frame;
            Pattern1 = pattern1;
            Pattern2 = pattern2;
        }

        public Sprite Frame { get; private set; }
        public Pattern Pattern1 { get; private set; }
        public Pattern Pattern2 { get; private set; }
    }

    [Serializable]
    public class Pattern
    {
        public Sprite Sprite;
        public Color Color;
    }

    [Serializable]
    public class Ornament
    {
        public Sprite Sprite;
        public Color Color;
    }

    [Serializable]
    public class Blazon
    {
        public Sprite Sprite;
        public Color Color;
    }

    public class BadgeCreator
    {
        public BadgeCreator()
        {
        }

        public System.Collections.Generic.List<Badge> CreatePresetBadges()
        {
            System.Collections.Generic.List<Badge> badges = new System.Collections.Generic.List<Badge>();
            return badges;
        }

        public Sprite CreateFrame( string icon )
        {
            return null;
        }

        public Pattern CreatePattern( string icon, Color primaryColor, Color secondaryColor )
        {
            return null;
        }

        public Pattern CreateOrnament( string icon, Color color )
        {
            return null;
        }

        public Pattern CreateBlazon( string icon, Color color )
        {
            return null;
        }
    }
}
