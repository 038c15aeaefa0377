/*
 * Holds the description of one map: name, level, game mode, numeric id and an X/Y pair; Cost,
 * GameMode and IsFacebookBattle stay settable after construction.
 */
using QuaneRel.InGame;
using UnityEngine;

namespace UnityClient.GameMatch
{
    public class Map
    {
        private readonly string _name;

        /// <summary>
        /// Shorthand for the full constructor with X and Y both set to 0.
        /// </summary>
        public Map(string name, string level, GameMode gameMode, int id)
            : this(name, level, gameMode, id, 0f, 0f)
        {
        }

        public Map(string name, string level, GameMode gameMode, int id, float x, float y)
        {
            _name = name;
            _level = level;
            GameMode = gameMode;
            _id = id;
            _x = x;
            _y = y;
        }

        public string Name { get { return _name; } }

        public GameMode GameMode { get; set; }

        private readonly string _level;

        public string Level
        {
            get { return _level; }
        }

        /// <summary>
        /// Neither constructor sets Cost, so it stays 0 until assigned.
        /// </summary>
        public int Cost { get; set; }
        
        private readonly int _id;

        public int Id { get { return _id; } }

        private readonly float _x;

        public float X { get { return _x; } }

        private readonly float _y;

        public float Y { get { return _y; } }

        public bool IsFacebookBattle { get; set; }
    }
}
