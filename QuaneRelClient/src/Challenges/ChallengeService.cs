/*
 * Mirrors the user's daily challenges on the client and lets the user collect one. The challenge
 * array lives on the client's user object. TryHandleEvent rewrites it when master-server events
 * arrive: an added-or-updated event replaces or appends a challenge by Id, and a finished event
 * drops it and raises the failed or collected event. CollectChallenge only sends the request and
 * reports the server's return code; the list change for a collected challenge comes later, through
 * the finished event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using QuaneRel.Common;
using QuaneRel.Events.Master;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;
using QuaneRel.Client.Serialization;
using QuaneRel.Shared;

namespace QuaneRel.Client.Challenges
{
    public class ChallengeService : IPhotonEventsHandler
    {
        #region Events

        public event TypedEventHandler<ChallengeService, UserChallengeData> OnChallengeAdded;

        public event TypedEventHandler<ChallengeService, UserChallengeData> OnChallengeUpdated;

        public event TypedEventHandler<ChallengeService, UserChallengeData> OnChallengeFailed;

        public event TypedEventHandler<ChallengeService, UserChallengeData> OnChallengeCollected;

        #endregion Events

        #region Properties

        public QuaneRelClient Client
        {
            get { return _client; }
        }

        /// <summary>
        /// Stored on the user object, so every reader of User.Challenges sees the array this
        /// service builds. The setter is private, and this class only ever assigns it a freshly
        /// built array.
        /// </summary>
        public UserChallengeData[] Challenges
        {
            get
            {
                return _client.User.Challenges;
            }
            private set
            {
                _client.User.Challenges = value;
            }
        }

        /// <summary>
        /// Daily quota minus challenges added today, plus those still held, floored at 0. For
        /// example, 3 per day, 2 added today and 1 still held gives 3 - 2 + 1 = 2.
        /// </summary>
        public int TodayAvailableChallenges
        {
            get 
            {
                return Math.Max(_client.StaticData.ChallengesPerUserPerDay - _client.User.TodayAddedChallengesCount + Challenges.Length, 0); 
            }
        }

        #endregion Properties

        #region Constructors

        readonly QuaneRelClient _client;

        internal ChallengeService(QuaneRelClient client)
        {
            if (client == null) throw new ArgumentNullException("client");
            _client = client;
        }

        #endregion Constructors

        /// <summary>
        /// Throws unless connected to the master server. If the request can't be sent, the result
        /// is built with false. Otherwise a handler on the CompleteChallenge response queue sets
        /// the result to true only when the return code is 0.
        /// </summary>
        public IOperationResult<bool> CollectChallenge(UserChallengeData challenge)
        {
            if (challenge == null) throw new ArgumentNullException("challenge");
            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer) throw new InvalidOperationException("Not connected to master server");
            if (!_client.OpCustom(OperationCode.CompleteChallenge, new CompleteChallengeRequest
                {
                    UserChallengeId = challenge.UserChallenge.Id
                }, true))
            {
                return new OperationResult<bool>(false);
            }
            var result = new OperationResult<bool>();
            _client.ResponsesHandlingQueue[OperationCode.CompleteChallenge] += rr =>
            {
                result.Result = (rr.ReturnCode == 0);
            };
            return result;
        }

        #region IPhotonEventsHandler

        /// <summary>
        /// Any event code other than the two challenge events returns false, meaning the event was
        /// not consumed here.
        /// </summary>
        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            switch (photonEvent.Code)
            {
                case (byte)EventCode.ChallengeAddedOrUpdated:
                    {
                        var evt = DataContract.Event<ChallengeAddedOrUpdatedEvent>(photonEvent);
                        var updatedChallenge = evt.Challenge;
                        // Works on a copy and then assigns a new array, rather than editing the
                        // stored one in place.
                        var currentChallenges = new List<UserChallengeData>(Challenges);
                        // True when a challenge with the same Id was already held, so this is an
                        // update. False means a new challenge. The incoming challenge is appended
                        // in both cases.
                        var addedOrUpdated = currentChallenges.RemoveWhere(x => x.UserChallenge.Id == updatedChallenge.UserChallenge.Id) != 0;
                        currentChallenges.Add(updatedChallenge);
                        Challenges = currentChallenges.ToArray();
                        // Only new challenges count toward today's added total, which feeds
                        // TodayAvailableChallenges.
                        if (!addedOrUpdated)
                        {
                            _client.User.TodayAddedChallengesCount++;
                            OnChallengeAdded.Raise(this, updatedChallenge);
                        }
                        else
                        {
                            OnChallengeUpdated.Raise(this, updatedChallenge);
                        }
                    }
                    break;
                case (byte)EventCode.ChallengeFinished:
                    {
                        var evt = DataContract.Event<ChallengeFinishedEvent>(photonEvent);
                        var updatedChallenge = evt.Challenge;
                        // The finished challenge is removed from the stored array whatever the
                        // outcome.
                        var currentChallenges = new List<UserChallengeData>(Challenges);
                        currentChallenges.RemoveWhere(x => x.UserChallenge.Id == updatedChallenge.UserChallenge.Id);
                        Challenges = currentChallenges.ToArray();
                        if (evt.Success == false)
                        {
                            // Failed handlers run before the daily count is reset to 0, so they
                            // still see the old count.
                            OnChallengeFailed.Raise(this, updatedChallenge);
                            _client.User.TodayAddedChallengesCount = 0;
                        }
                        else
                        {
                            currentChallenges.Add(updatedChallenge);
                            // Collected handlers receive the challenge already flagged IsRemoved,
                            // and it is absent from Challenges.
                            updatedChallenge.UserChallenge.IsRemoved = true;
                            OnChallengeCollected.Raise(this, updatedChallenge);
                        }
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }

        void IPhotonEventsHandler.HandleUpdate()
        {
        }
        #endregion IPhotonEventsHandler
    }
}
