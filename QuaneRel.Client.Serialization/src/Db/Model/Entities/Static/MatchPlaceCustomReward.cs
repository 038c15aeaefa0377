/*
 * Maps a Place number to CoinsBase and GoldBase integers, with no logic of its own.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class MatchPlaceCustomReward
    {
        public virtual int Place { get; set; }

        public virtual int CoinsBase { get; set; }

        public virtual int GoldBase { get; set; }
    }
}
