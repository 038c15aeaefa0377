/*
 * Pairs an alias with a sprite and matches it to a linkage entry by comparing Alias with the
 * entry's ActionAlias.
 */
using System;
using JetBrains.Annotations;
using QuaneRel.Databases.Base;
using UnityEngine;

namespace QuaneRel.Databases.TalentsEffects
{
    [Serializable]
    public struct TalentIcon : IDatabaseEntity{
        public string Alias;
        public Sprite Sprite;

        public bool Equalse(LinkageFxEntity linkage){
            // A default linkage entry never matches, even when both aliases are null.
            if (linkage.IsNullOrEmpty()) return false;

            return Alias == linkage.ActionAlias;
        }
    }
}
