/*
 * Pairs an Id with an Xp total.
 */
namespace QuaneRel.MasterServer.Tournament
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class TournamentEntity
    {
        public TournamentEntity(int id, int xp)
        {
            this.Id = id;
            this.Xp = xp;
        }

        /// <summary>
        /// Declaring the two-argument constructor removes the implicit parameterless one, so this
        /// constructor keeps new TournamentEntity() available.
        /// </summary>
        public TournamentEntity()
        {
        }

        public int Id { get; set; }

        public int Xp { get; set; }
    }
}
