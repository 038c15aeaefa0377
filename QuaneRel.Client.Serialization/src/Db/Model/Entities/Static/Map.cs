/*
 * Holds a map's Id, its two names, the client scene name, an active flag, MatchTimeMax, an
 * optional GameMode and a smart-challenge flag, plus an attached GameMapPublicInfo.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    using QuaneRel.GameServer;
    using QuaneRel.InGame;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class Map
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual string NonUniqueName { get; set; }

        public virtual bool IsAcceptableForSmartChallengeTrigger { get; set; }

        public virtual GameMode? GameType { get; set; }

        public virtual int MatchTimeMax { get; set; }

        public virtual string SceneOnClient { get; set; }

        public virtual bool IsActive { get; set; }

        private GameMapPublicInfo _publicInfoCache;

        /// <summary>
        /// Only passes values through to _publicInfoCache. Nothing here fills or invalidates it, so
        /// it stays null until something assigns it.
        /// </summary>
        public virtual GameMapPublicInfo PublicInfo
        {
            get
            {
                return this._publicInfoCache;
            }
            set
            {
                this._publicInfoCache = value;
            }
        }

        public override string ToString()
        {
            // A null GameType prints as "any mode", for example "Map Arena for any mode".
            return string.Format("Map {0} for {1}", this.Name, this.GameType.HasValue ? this.GameType.Value.ToString() : "any mode");
        }
    }
}
