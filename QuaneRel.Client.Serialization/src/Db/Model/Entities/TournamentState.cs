/*
 * Stores a tournament's id, start time and tournament class id.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class TournamentState
    {
        public virtual Int32 Id { get; set; }

        public virtual DateTime StartedAt { get; set; }

        public virtual Int32 TournamentClassId { get; set; }

        public override string ToString()
        {
            // String concatenation formats StartedAt in the current culture.
            return "Tournament " + Id + " started at " + StartedAt + ", class " + TournamentClassId;
        }
    }
}
