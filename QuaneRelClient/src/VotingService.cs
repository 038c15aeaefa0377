/*
 * Tracks how many votes each user received after a match, keyed by user id. An initialization
 * event replaces the whole map, then each vote event adds its increment to that user's running
 * total. SubmitVote sends a request and does not touch the map, which changes only through the
 * handled events.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using QuaneRel.Events.Master;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;

namespace QuaneRel.Client
{
    /// <summary>
    /// Sends the votes given to players after a match and keeps the votes each user received, by user id.
    /// </summary>
    public class VotingService : IPhotonEventsHandler
    {
        private readonly QuaneRelClient _client;
        /// <summary>
        /// Maps a user id to the total votes that user has received.
        /// </summary>
        private readonly Dictionary<int, int> _receivedVotes = new Dictionary<int, int>();

        public IReadOnlyDictionary<int, int> ReceivedVotes => _receivedVotes;

        internal VotingService(QuaneRelClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            _client = client;
        }

        public IOperationResult<bool> SubmitVote(int userId, int votes)
        {
            return _client.RequestAsync(OperationCode.MatchFinishedSubmitVote,
                new MatchFinishedSubmitVoteRequest(userId, votes)).ChainAsOkOrError();
        }

        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            switch ((EventCode)photonEvent.Code)
            {
                case EventCode.MatchFinishedVotesInitialization:
                    _receivedVotes.Clear();
                    // Keys are user objects, and only their Id is kept, so a later pair with the
                    // same Id overwrites an earlier one.
                    foreach (var pair in photonEvent.Event<MatchFinishedVotesInitializationEvent>().UserToReceivedVotes.Value)
                        _receivedVotes[pair.Key.Id] = pair.Value;
                    return true;
                case EventCode.MatchFinishedVote:
                    var ev = photonEvent.Event<MatchFinishedVoteEvent>();
                    int votes;
                    // An unknown user leaves votes at 0, so the first increment starts the total.
                    // For example, a total of 3 with AddedVotes of 2 becomes 5.
                    _receivedVotes.TryGetValue(ev.UserId, out votes);
                    // AddedVotes is the increase, so it is added to what the user had.
                    _receivedVotes[ev.UserId] = votes + ev.AddedVotes;
                    return true;
            }
            // Other codes are not consumed here.
            return false;
        }

        void IPhotonEventsHandler.HandleUpdate()
        {
        }
    }
}
