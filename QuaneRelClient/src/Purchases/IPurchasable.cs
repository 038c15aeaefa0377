/*
 * Purchase contracts: a transaction carries a nullable result, the server's transaction response
 * and user data, and signals completion through OnCompleted.
 */
using QuaneRel.Operations.Shared;
using System;

namespace QuaneRel.Client.Purchases
{
    public interface ITransaction
    {
        bool? Result { get; }
        TransactionResponse TransactionResponse { get; set; }
        object UserData { get; set; }
        event Action<ITransaction> OnCompleted;
    }

    public interface IPurchasable
    {
        void HandlePurchase();
    }
}
