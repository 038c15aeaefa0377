/*
 * After a successful item purchase, adds a new user item built from the static item, with 0 as the
 * second argument, to the local item list. It then lets the base class apply currency changes.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class ItemTransaction : TransactionBase
    {
        readonly Item _item;

        public override void Complete(TransactionResponse responseIfSuccess)
        {
            if (responseIfSuccess != null && !responseIfSuccess.UserDataSent)
                Client.User.DbEntity.Items.Add(new UserItem(_item, 0));

            base.Complete(responseIfSuccess);
        }


        public ItemTransaction(QuaneRelClient client, Item item)
            : base(client)
        {
            if (item == null)
                throw new System.ArgumentNullException(nameof(item));

            _item = item;
        }
    }
}
