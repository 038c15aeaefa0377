/*
 * After a successful potion purchase, sets the user's potions to the maximum allowed at the
 * current server time. It then lets the base class apply currency changes.
 */
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class PotionsTransaction : TransactionBase
    {
        public override void Complete(TransactionResponse responseIfSuccess)
        {
            if (responseIfSuccess != null && !responseIfSuccess.UserDataSent)
                Client.User.DbEntity.SetPotions(Client.User.DbEntity.GetMaxPotions(Client.ServerUtcNow), Client.ServerUtcNow);

            base.Complete(responseIfSuccess);
        }


        public PotionsTransaction(QuaneRelClient client)
            : base(client)
        {
        }
    }
}
