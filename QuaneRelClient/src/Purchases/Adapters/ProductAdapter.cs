/*
 * Common base for purchasable products. Each subclass builds a request and a matching transaction.
 * RequestPurchase sends the request and routes the response to CompleteTransaction, which ends the
 * transaction with either success data or failure.
 */
using System;
using ExitGames.Client.Photon;
using QuaneRel.Client.Purchases.Products;
using QuaneRel.Client.Serialization;
using QuaneRel.Operations;
using QuaneRel.Operations.Shared;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Purchases.Adapters
{
    public abstract class ProductAdapter<T> : IProduct
    {
        /// <summary>
        /// Left unset when the parameterless constructor is used. Adapters built that way rely on
        /// their own fields instead.
        /// </summary>
        protected T Product;

        public abstract string Id { get; }
        public abstract string Title { get; }
        internal abstract ITransaction HandlePurchase(QuaneRelClient client);
        
        protected ProductAdapter()
        {

        } 

        protected ProductAdapter(T product)
        {
            Product = product;
        }
        
        public virtual bool IsAllowedInMatching => false;

        public virtual void HandlePurchase(){}

        protected bool CompleteTransaction(QuaneRelClient client, ITransaction transaction, OperationResponse response)
        {
            if (transaction == null) 
                throw new ArgumentNullException(nameof(transaction));

            if (response == null) 
                throw new ArgumentNullException(nameof(response));

            // Clears any stored discount on every response, whether it succeeded or not.
            client.MasterService.LastReceivedDiscount = null;

            // The cast requires every transaction passed here to derive from TransactionBase.
            var t = (TransactionBase)transaction;
            
            // A nonzero return code is logged and treated as failure by completing with null.
            if (response.ReturnCode != 0)
            {
                Console.WriteLine("Transaction error " + response.ReturnCode + ": " + response.DebugMessage);
                t.Complete(null);
                return false;
            }

            t.Complete(response.Parameters.Response<TransactionResponse>());
            return true;
        }

        protected void RequestPurchase<T2>(QuaneRelClient client, T2 r, TransactionBase transaction) where T2 : Operation, ITransactionInfo
        {
            // When the send fails, the transaction is completed as failed right away. Otherwise it
            // completes when a response with the same operation code is handled.
            if (client.OpCustom(((ITransactionInfo)r).OperationCode, r, true))
            {
                client.ResponsesHandlingQueue[((ITransactionInfo)r).OperationCode] += rr => CompleteTransaction(client, transaction, rr);
            }
            else
            {
                transaction.Complete(null);
            }
        }
    }
}
