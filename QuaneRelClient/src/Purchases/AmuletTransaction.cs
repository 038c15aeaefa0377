/*
 * Marks a bought amulet as the user's active one locally after the server confirms the purchase.
 * This is skipped when the response says user data was sent.
 */
using System;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class AmuletTransaction : TransactionBase
    {
        readonly Amulet _amulet;

        public override void Complete(TransactionResponse responseIfSuccess)
        {
            if (responseIfSuccess != null && !responseIfSuccess.UserDataSent)
            {
                // Records the time the amulet was set using server time, not the device clock.
                Client.User.DbEntity.AmuletSetAtTime = Client.ServerUtcNow;
                Client.User.DbEntity.ActiveAmuletId = _amulet?.Id;
            }

            base.Complete(responseIfSuccess);
        }


        public AmuletTransaction(QuaneRelClient client, Amulet amulet)
            : base(client)
        {
            if (amulet == null)
                throw new ArgumentNullException(nameof(amulet));

            _amulet = amulet;
        }
    }
}
