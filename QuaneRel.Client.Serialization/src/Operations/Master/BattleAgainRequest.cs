/*
 * Asks the master to start another battle, passing the client's preferred server names.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class BattleAgainRequest : Operation
    {
        [DataMember(Code = 12)]
        public string[] ClosestServersTop { get; set; }

        /// <summary>
        /// Leaves ClosestServersTop null.
        /// </summary>
        public BattleAgainRequest()
        {
        }

        /// <summary>
        /// Keeps the caller's array reference; the array is not copied.
        /// </summary>
        public BattleAgainRequest(string[] closestServersTop)
        {
            ClosestServersTop = closestServersTop;
        }
    }
}
