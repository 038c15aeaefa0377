/*
 * Shared completion logic for purchase transactions. A non-null response means success: the
 * response is stored, and coin and gold differences are applied unless user data was sent. A null
 * response means failure. A transaction may complete only once, and listeners are notified at
 * completion, or on subscribing if completion already happened.
 */
using System;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
	public abstract class TransactionBase : ITransaction
	{
		protected QuaneRelClient Client { get; }

		protected TransactionBase(QuaneRelClient client)
		{
			if (client == null) 
				throw new ArgumentNullException(nameof(client));

            Client = client;
        }

		public virtual void Complete(TransactionResponse responseIfSuccess)
		{
			// Result stays null until the first completion, so any second call throws.
			if (Result != null) 
				throw new InvalidOperationException("Already completed");

            if (responseIfSuccess != null)
            {
                TransactionResponse = responseIfSuccess;

                if (!responseIfSuccess.UserDataSent)
                    Client.MasterService.CurrenciesService.ChangeCurrencies(responseIfSuccess.CoinsDifference, responseIfSuccess.GoldDifference);

                Result = true;
            }
            else
            {
                Result = false;
            }

		    _onCompleted?.Invoke(this);
		}

		private Action<ITransaction> _onCompleted;
        public event Action<ITransaction> OnCompleted
        {
            add
            {
                if (value == null) return;

                _onCompleted += value;

                // Subscribers added after completion are called at once, so none miss the outcome.
                if (Result != null)
                    value(this);
            }
            remove
            {
                _onCompleted -= value;
            }
        }

	    public TransactionResponse TransactionResponse { get; set; }

	    public object UserData { get; set; }

        public virtual bool? Result { get; private set; }
	}
}
