/*
 * Turns the guild service's "guild data reinitialized" event into an observable stream. Configure
 * subscribes to that event. Each event sends a fresh RetrieveGuildInfo request for the current
 * guild id. GuildDataReinitialized then emits the fetched info, or the info carried in the event
 * if the response has no result. Dispose removes the subscription.
 */
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.Events.Master;
using System;
using UniRx;
using UnityClient;

namespace QuaneRel.Profiles.Orden
{
    public class OrdenEventManager : IDisposable
    {
        public readonly ISubject<PublishedInfo> User_RejectInviteResponse = new Subject<PublishedInfo>();
        public readonly ISubject<PublishedInfo> User_CancelJoinResponse = new Subject<PublishedInfo>();
        public readonly ISubject<PublishedInfo> User_RequestSentResponse = new Subject<PublishedInfo>();
        public readonly ISubject<PublishedInfo> User_RequestRejectedResponse = new Subject<PublishedInfo>();
        public readonly ISubject<PublishedInfo> User_LeaveGuildResponse = new Subject<PublishedInfo>();
        public readonly ISubject<PublishedInfo> Admin_EnterGuildResponse = new Subject<PublishedInfo>();

        public readonly ISubject<PublishedInfo> GuildDataReinitialized = new Subject<PublishedInfo>();

        private readonly INetworkManager _networkManager;

        public OrdenEventManager(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void Configure()
        {
            // Each call adds another handler, so calling Configure twice makes every event emit
            // twice. Each Dispose removes one handler.
            _networkManager.Client.MasterService.GuildService.OnGuildDataReinitialized += OnGuildDataReinitialized;
        }

        private void OnGuildDataReinitialized(GuildInternalDataEvent rawResult)
        {
            // The guild id is read from the service at event time, not from the event. Emission
            // happens later, when the response arrives.
            _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(_networkManager.Client.MasterService.GuildService.Guild.Id).OnReceived += res =>
            {
                if (res.HasResult)
                {
                    GuildDataReinitialized.OnNext(res.Result);
                }
                else
                {
                    // Falls back to the info carried in the event when the fresh lookup returns
                    // nothing.
                    GuildDataReinitialized.OnNext(rawResult.Info);
                }
            };
        }

        /// <summary>
        /// This is an explicit implementation, so Dispose can only be called through an IDisposable
        /// reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            _networkManager.Client.MasterService.GuildService.OnGuildDataReinitialized -= OnGuildDataReinitialized;
        }
    }
}
