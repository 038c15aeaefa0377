/*
 * Stores one accumulated statistic value for a character, keyed by game mode and counter type id,
 * as a serializable entity.
 */
using System;
using AqlaSerializer;
using QuaneRel.InGame;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class CharacterStatisticsCumulative
    {
        public virtual Int32 Id { get; set; }

        public virtual Int32? CharacterId { get; set; }

        public virtual GameMode GameMode { get; set; }

        public virtual Int32 CounterTypeId { get; set; }

        public virtual Single Value { get; set; }

        public CharacterStatisticsCumulative() {}
        
        public override string ToString()
        {
            // Shows "New" for an unsaved row with Id 0, so Id 0, character 3 and counter 7 print
            // as "New c:3, m:..., n:7 v:...".
            return string.Format("{0} c:{1}, m:{2}, n:{3} v:{4}", Id == 0 ? "New" : Id.ToString(), CharacterId, GameMode, CounterTypeId, Value);
        }
    } // class CharacterStatisticsCumulative
} // namespace QuaneRel.Db.Model.Entities
