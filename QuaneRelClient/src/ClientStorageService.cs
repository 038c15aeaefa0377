/*
 * Provides key/value client storage through QuaneRelClient: storing, deleting and retrieving byte
 * arrays by string key. Each call checks its argument, sends one request with RequestAsync and
 * turns the raw response into a typed result.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;
using QuaneRel.Client.Serialization;

namespace QuaneRel.Client
{
    public class ClientStorageService
    {
        private readonly QuaneRelClient _client;

        public QuaneRelClient Client
        {
            get { return _client; }
        }

        internal ClientStorageService(QuaneRelClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            _client = client;
        }

        /// <summary>
        /// Sends every pair in one SetClientStorage request; the result comes from
        /// ChainAsOkOrError.
        /// </summary>
        public IOperationResult<bool> StoreAll(Dictionary<string, byte[]> pairs)
        {
            if (pairs == null)
                throw new ArgumentNullException("pairs");
            return
                _client.RequestAsync(OperationCode.SetClientStorage, new SetClientStorageRequest(pairs))
                    .ChainAsOkOrError();
        }

        /// <summary>
        /// Deletes all the given keys in one request.
        /// </summary>
        public IOperationResult<bool> DeleteAll(string[] keys)
        {
            if (keys == null)
                throw new ArgumentNullException("keys");
            return
                _client.RequestAsync(OperationCode.DeleteClientStorage, new ClientStorageRequest(keys))
                    .ChainAsOkOrError();
        }

        public IOperationResult<Dictionary<string, byte[]>> RetrieveAll(string[] keys)
        {
            if (keys == null)
                throw new ArgumentNullException("keys");
            return
                _client.RequestAsync(OperationCode.GetClientStorage, new ClientStorageRequest(keys))
                    .Chain(r => r.ReturnCode != 0 ? null : DataContract.Response<GetClientStorageResponse>(r.Parameters).Pairs);
        }
    }
}
