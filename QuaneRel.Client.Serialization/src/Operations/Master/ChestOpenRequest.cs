/*
 * Asks to act on one chest by its id: either open it instantly or start its unlock.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{

    public class ChestOpenRequest : Operation
    {
        [DataMember(Code = 0)]
        public int Id { get; set; }

        /// <summary>
        /// InstantOpen and StartUnlock are independent flags; this class does not stop both being
        /// true.
        /// </summary>
        [DataMember(Code = 1)]
        public bool InstantOpen { get; set; }

        [DataMember(Code = 2)]
        public bool StartUnlock { get; set; }

        public ChestOpenRequest() { }
    }
}
