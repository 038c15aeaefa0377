/*
 * Asks to join a random game. It carries the wanted game modes as bytes, an optional map name, the
 * preferred server names and a debug flag. GameModes is the typed view of GameModeCodes: each get
 * or set converts the whole array with LINQ.
 */
using System.Linq;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class JoinRandomGameRequest : Operation
    {
        [DataMember(Code = 10)]
        public byte[] GameModeCodes { get; set; }

        public GameMode[] GameModes
        {
            // Builds a new array on every read, so changing the returned array does not change
            // GameModeCodes. A null GameModeCodes makes Select throw ArgumentNullException.
            get { return GameModeCodes.Select(x => (GameMode) x).ToArray(); }
            // Each mode is narrowed to a byte, so a mode with a value above 255 keeps only its low
            // eight bits.
            set { GameModeCodes = value.Select(x => (byte) x).ToArray(); }
        }


        [DataMember(Code = 11, IsOptional = true)]
        public string MapName { get; set; }

        [DataMember(Code = 12)]
        public string[] ClosestServersTop { get; set; }

        [DataMember(Code = 13)]
        public bool DebugFast { get; set; }


        public JoinRandomGameRequest()
        {
        }

        public JoinRandomGameRequest(GameMode[] gameTypes, string mapName, string[] closestServersTop, bool debugFast)
        {
            // Goes through the GameModes setter, so the constructor fills GameModeCodes and a null
            // gameTypes throws here.
            GameModes = gameTypes;
            MapName = mapName;
            ClosestServersTop = closestServersTop;
            DebugFast = debugFast;
        }
    }
}
