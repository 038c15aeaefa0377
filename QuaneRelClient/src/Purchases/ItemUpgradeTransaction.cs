/*
 * Finishes an item upgrade locally by clearing the upgrade start and end times. This only happens
 * if an upgrade was already running when the transaction was created.
 */
using System;
using System.Linq;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class ItemUpgradeTransaction : TransactionBase
    {
        readonly UserItem _item;
        readonly bool _wasUpgradeStarted;

        public override void Complete(TransactionResponse responseIfSuccess)
        {
            if (responseIfSuccess != null && !responseIfSuccess.UserDataSent)
            {
                if (_wasUpgradeStarted)
                {
                    // Finds the entry in the user's list by id, not by reference. First throws if
                    // no entry matches.
                    var userItem = Client.User.DbEntity.Items.First(item => item.Id == _item.Id);

                    userItem.UpgradeStartedAt = null;
                    userItem.UpgradeEndAt = null;
                }
            }

            base.Complete(responseIfSuccess);
        }

        public ItemUpgradeTransaction(QuaneRelClient client, UserItem item)
            : base(client)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            _item = item;
            // Captured at construction, before the request is sent, so later changes to the item
            // do not change this value.
            _wasUpgradeStarted = item.UpgradeStartedAt != null;
        }
    }
}
