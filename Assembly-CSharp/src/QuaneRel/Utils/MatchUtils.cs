/*
 * Static match helpers. They look up a room player by actor number through the network client's
 * current game, map a character class id to its projectile type, and turn a class's attack cone
 * into a cosine value. They also resolve localized map and game-mode names from a map's scene and
 * internal names. The lookups give None or an empty string when nothing matches.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.InGame;
using static SimpleLogger.Logger;
using QuaneRel.Heroes.Mediators;
using UnityClient.GameMatch.ShootSystem;
using QuaneRel.Shared;
using Connection;

namespace QuaneRel.Utils
{
    public static class MatchUtils
    {
        /// <summary>
        /// Assumes NetworkManager.Instance, its client and a current game all exist.
        /// </summary>
        public static Player GetPlayerByActorNr(this int actorNr)
        {
            return NetworkManager.Instance.Client.GameService.CurrentGame.GetPlayer(actorNr);
        }

        public static ThrowableObjectType GetThrowableTypeByClass(this Db.Model.Entities.Static.CharacterClass characterClass)
        {
            ThrowableObjectType result;

            // Ids other than 2, 8, 3, 6 and 4 give None.
            switch (characterClass.Id)
            {
                case 2:
                    result = ThrowableObjectType.Arrow;
                    break;
                case 8:
                    result = ThrowableObjectType.Bolt;
                    break;
                case 3:
                    result = ThrowableObjectType.MageRegular;
                    break;
                case 6:
                    result = ThrowableObjectType.PriestRegular;
                    break;
                case 4:
                    result = ThrowableObjectType.NecromancerRegular;
                    break;
                default:
                    result = ThrowableObjectType.None;
                    break;
            }

            return result;
        }

        public static float CalcDeviationAngleByClass(Db.Model.Entities.Static.CharacterClass characterClass)
        {
            // Half the cone angle is converted to radians and its cosine taken. A 90-degree cone
            // gives cos(45°) ≈ 0.707, and a wider cone gives a smaller value.
            return (float)Math.Cos((characterClass.AttackConeAngle * 0.5f) * Math.PI / 180);
        }

        public static string GetMapNameByMap(Db.Model.Entities.Static.Map map)
        {
            var mapName = string.Empty;

            // Branches are tried in order and the first match wins; SceneOnClient is checked
            // before NonUniqueName in each, and fallen_mountain reuses the Asia label.
            if (map.SceneOnClient.Equals("mapasia1"))
            {
                mapName = global::Language.Get("MAP_ASIA", "localization");
            }
            else if (map.SceneOnClient.Equals("mapcastle1") || map.NonUniqueName.Contains("ascended_temple"))
            {
                mapName = global::Language.Get("MAP_CASTLE", "localization");
            }
            else if (map.SceneOnClient.Equals("mapvolcano") || map.NonUniqueName.Contains("forlorn_peak"))
            {
                mapName = global::Language.Get("MAP_VOLCANO", "localization");
            }
            else if (map.SceneOnClient.Equals("mapegypt") || map.NonUniqueName.Contains("summoners_desert"))
            {
                mapName = global::Language.Get("MAP_EGYPT", "localization");
            }
            else if (map.NonUniqueName.Contains("fallen_mountain"))
            {
                mapName = global::Language.Get("MAP_ASIA", "localization");
            }

            return mapName;
        }

        public static string GetGameModeByMap(Db.Model.Entities.Static.Map map)
        {
            var gameMode = string.Empty;

            // GameType is compared with null before the switch; modes other than the three listed
            // leave the result empty.
            if (map.GameType != null)
            {
                switch (map.GameType)
                {
                    case GameMode.TeamFlag:
                    case GameMode.TeamFlagPve:
                        gameMode = global::Language.Get("CTF_MODE", "localization");
                        break;
                    case GameMode.TeamPtk:
                        gameMode = global::Language.Get("PTK_MODE", "localization");
                        break;
                }
            }

            return gameMode;
        }
    }
}
