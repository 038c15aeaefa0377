/*
 * Adds no local changes, so completion only applies the base currency difference and sets the
 * result.
 */
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class CharacterTransaction : TransactionBase
    {
        public CharacterTransaction(QuaneRelClient client)
            : base(client)
        {

        }
    }
}
