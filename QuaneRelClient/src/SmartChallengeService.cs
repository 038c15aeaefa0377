/*
 * Keeps the user's smart challenges in step with the server and credits their rewards. Collecting
 * a challenge sends a request and, on success, marks it collected and adds coins or gold locally.
 * Counter events update progress and mark challenges completed. A restart event credits completed
 * challenges, replaces the whole list and records the start time. After authenticating on the
 * master server, notifications the user has not yet seen are raised again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Events;
using QuaneRel.Events.Master;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;

namespace QuaneRel.Client
{
	public class SmartChallengeService : IPhotonEventsHandler
	{
		public QuaneRelClient Client
		{
			get { return _client; }
		}

		private readonly QuaneRelClient _client;

		/// <summary>
		/// Falls back to an empty array when the user entity has no challenge list.
		/// </summary>
		public ICollection<UserSmartChallenge> Challenges
		{
			get
			{
				ICollection<UserSmartChallenge> collection = _client.User.DbEntity.SmartChallenges;
				ICollection<UserSmartChallenge> result = collection;
				if (collection == null)
				{
					result = new UserSmartChallenge[0];
				}
				return result;
			}
		}

		public event TypedEventHandler<SmartChallengeService> AllRestarted;

		public event TypedEventHandler<SmartChallengeService, UserSmartChallenge> ChallengeCounterUpdated;


		internal SmartChallengeService(QuaneRelClient client)
		{
			if (client == null) throw new ArgumentNullException("client");
			_client = client;
			_client.OnStateChangedHandler += _client_OnStateChangedHandler;
		}


		public IOperationResult<bool> CollectChallenge(UserSmartChallenge challenge)
        {
            return _client.RequestAsync(OperationCode.SmartChallengeCollect, new SmartChallengeCollectRequest { UserChallengeId = challenge.Id })
                .Chain(r =>
                {
                    // The reward is credited locally only when the server collected it.
                    var collected = r != null && r.ReturnCode == 0;
                    if (collected)
                        HandleChallengeCollected(challenge);
                    return collected;
                });
        }

		/// <summary>
		/// Coins go in the first ChangeCurrencies argument and gold in the second; any other reward
		/// category only changes the status.
		/// </summary>
		private void HandleChallengeCollected(UserSmartChallenge challenge)
		{
			challenge.Status = UserSmartChallengeStatus.Collected;
			switch (challenge.RewardCategory)
			{
				case SmartChallengeRewardCategory.Coins:
					Client.MasterService.CurrenciesService.ChangeCurrencies(challenge.Reward, 0);
					break;
				case SmartChallengeRewardCategory.Gold:
					Client.MasterService.CurrenciesService.ChangeCurrencies(0, challenge.Reward);
					break;
			}
		}

		bool IPhotonEventsHandler.TryHandleEvent(ExitGames.Client.Photon.EventData photonEvent)
		{
			var eventCode = photonEvent.Code;
			if (eventCode == 31)
			{
				SmartChallengeCounterUpdatedEvent ev = photonEvent.Event<SmartChallengeCounterUpdatedEvent>();
				UserSmartChallenge userSmartChallenge = Challenges.FirstOrDefault((UserSmartChallenge c) => c.Id == ev.Id);
				// A counter event for an id that is not in the list is ignored, but it still
				// counts as handled.
				if (userSmartChallenge != null)
				{
					userSmartChallenge.SuccessCounter = ev.CounterValue;
					// Status moves to Completed once the counter reaches the criteria, for example
					// criteria 5 with counter 5; a lower counter never resets it.
					if (ev.CounterValue >= userSmartChallenge.SmartChallenge.SuccessCounterCriteria)
					{
						userSmartChallenge.Status = UserSmartChallengeStatus.Completed;
					}

                    Console.WriteLine("SmartChallengeService: counter updated for " + userSmartChallenge);
					ChallengeCounterUpdated?.Invoke(this, userSmartChallenge);
				}
			}
			else
			{
				if (eventCode != 32)
				{
					return false;
				}
				SmartChallengeRestartEvent ev2 = photonEvent.Event<SmartChallengeRestartEvent>();
				// Completed challenges are credited before Clear, because Clear drops them from
				// the list.
				foreach (UserSmartChallenge challenge in Challenges)
				{
					if (challenge.Status == UserSmartChallengeStatus.Completed)
					{
						challenge.WasUpdateViewed = false;
						HandleChallengeCollected(challenge);
					}
				}
				Challenges.Clear();
				foreach (SmartChallengeRestartEvent.Challenge challenge2 in ev2.Challenges)
				{
					// Each new challenge is built from the static definition looked up by InfoId,
					// with the reward, event argument and id sent by the server.
					Challenges.Add(new UserSmartChallenge((QuaneRel.Db.Model.Entities.User)_client.User, _client.StaticData.SmartChallenges[challenge2.InfoId].DbEntity, challenge2.Reward, challenge2.EventArgument)
					{
						Id = challenge2.Id
					});
				}
				_client.User.DbEntity.SmartChallengesWereSetAtTime = new DateTime?(ev2.StartedAt);
				AllRestarted?.Invoke(this, EventArgs.Empty);
			}
			return true;
		}

		void IPhotonEventsHandler.HandleUpdate()
		{
		}

		/// <summary>
		/// On each authentication to the master server, raises AllRestarted if the restart is
		/// unseen, and ChallengeCounterUpdated for each challenge not yet viewed. The viewed flags
		/// are set before each event so the same update is not reported twice.
		/// </summary>
		private void _client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
		{
			if (e.Value == ClientState.Authenticated)
			{
				if (_client.Server == QuaneRelClient.ServerConnection.MasterServer)
				{
					if (!_client.User.DbEntity.SmartChallengeRestartWasViewed)
					{
						_client.User.DbEntity.SmartChallengeRestartWasViewed = true;
						AllRestarted?.Invoke(this, EventArgs.Empty);
					}
					foreach (UserSmartChallenge challenge in _client.User.DbEntity.SmartChallenges)
					{
						if (!challenge.WasUpdateViewed)
						{
							challenge.WasUpdateViewed = true;
							ChallengeCounterUpdated?.Invoke(this, challenge);
						}
					}
				}
			}
		}
	}
}
