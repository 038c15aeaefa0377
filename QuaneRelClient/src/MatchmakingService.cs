/*
 * Keeps the local list of players in the current matching room in step with server events and
 * reports each change through the added, updated and removed events. A room switch removes every
 * known player and adds the new set. A merge removes players missing from the new set, then adds
 * or updates the rest. Single add and remove events patch the list. Reaching the master server
 * after authentication clears the list outright.
 */
using QuaneRel.Client.Guild;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Master;
using QuaneRel.Shared;

namespace QuaneRel.Client
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using ExitGames.Client.Photon;

	using QuaneRel.Client.Serialization;
	using QuaneRel.Db.Model.Entities.Static;
	using QuaneRel.Operations;
	using QuaneRel.Operations.Master;

	public class MatchmakingService : IPhotonEventsHandler
	{
		private readonly QuaneRelClient _client;
		private readonly List<MatchingRoomPlayersEvent.Element> _players = new List<MatchingRoomPlayersEvent.Element>();

		/// <summary>
		/// Read-only view over the same list, so it reflects every change the handlers make.
		/// </summary>
		public ReadOnlyCollection<MatchingRoomPlayersEvent.Element> Players { get; }

		public event EventHandlerEx<EventArg<MatchingRoomPlayersEvent.Element>> PlayerAdded, PlayerUpdated, PlayerRemoved;
		public event EventHandler ClearedDuringInitialization;

		public MatchmakingService(QuaneRelClient client)
		{
			if (client == null) throw new ArgumentNullException(nameof(client));

			Players = new ReadOnlyCollection<MatchingRoomPlayersEvent.Element>(_players);
			_client = client;

			_client.OnStateChangedHandler += _client_OnStateChangedHandler;
		}

		private void _client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
		{
			if (e.Value == ClientState.Authenticated)
			{
				if (_client.Server == QuaneRelClient.ServerConnection.MasterServer)
				{
					// Players are dropped without PlayerRemoved events; subscribers learn of this
					// only through ClearedDuringInitialization.
					_players.Clear();
					ClearedDuringInitialization?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
		{
			EventCode ec = (EventCode)photonEvent.Code;
            Console.WriteLine($"MatchmakingService.TryHandleEvent: {ec}");
            switch (ec)
			{
				case EventCode.MatchingRoomSwitched:
					var ev = photonEvent.Event<MatchingRoomPlayersEvent>();
					// Iterates over a copy because Remove changes the list inside the loop.
					foreach (var p in _players.ToArray())
					{
						_players.Remove(p);
						PlayerRemoved?.Invoke(this, new EventArg<MatchingRoomPlayersEvent.Element>(p));
					}

					_players.Clear();
					AddMergePlayers(ev);
					break;
				case EventCode.MatchingRoomPlayersMerge:
					{
						var rpl = photonEvent.Event<MatchingRoomPlayersEvent>();
						var olds = _players.ToArray();
						foreach (var p in olds)
						{
							// An old player is kept only if some new entry has the same slot, the
							// same validity and, when valid, the same user id. For example, a
							// valid user in slot 2 survives only if the new list still has that
							// user id in slot 2.
							if (rpl.Players.All(
								x =>
								x.RoomSlot != p.RoomSlot || p.User.IsValid != x.User.IsValid
								|| p.User.IsValid && p.User.Id != x.User.Id))
							{
								_players.Remove(p);
								PlayerRemoved?.Invoke(this, new EventArg<MatchingRoomPlayersEvent.Element>(p));
							}
						}

						AddMergePlayers(rpl);

						break;
					}

				case EventCode.MatchingRoomPlayerAdded:
					AddMergePlayers(photonEvent.Event<MatchingRoomPlayersEvent>());
					break;

				case EventCode.MatchingRoomPlayerRemoved:

					foreach (var p in photonEvent.Event<MatchingRoomPlayersEvent>().Players)
					{
						// only 1 player with current user id
						var index =
							_players.Select((x, i) => x.User.Id == p.User.Id ? (int?)i : null)
								.FirstOrDefault(i => i.HasValue);
						if (index.HasValue)
						{
							// When both the stored user and the incoming user are valid, the
							// removed element gets freshly configured user info before
							// PlayerRemoved is raised.
							var player = _players[index.Value];
							_players.RemoveAt(index.Value);
							if (player.User.IsValid)
							{
								if (p.User.IsValid)
									player.User = _client.ConfigureUserInfo(p.User);
							}

							PlayerRemoved?.Invoke(this, new EventArg<MatchingRoomPlayersEvent.Element>(player));
						}
					}

					break;
				default:
					return false;
			}

			return true;
		}

		private void AddMergePlayers(MatchingRoomPlayersEvent ev)
		{
			foreach (var p in ev.Players)
			{
				var user = p.User;
				if (user.IsValid) user = _client.ConfigureUserInfo(user);
				p.User = user;

				// A match needs both the same slot and the same user id, so a known user arriving
				// in a different slot is added as a new entry instead of being updated.
				var oldIndex =
					_players.IndexOf(x => x.RoomSlot == p.RoomSlot && x.User.Id == p.User.Id);
				if (oldIndex >= 0)
				{
					_players[oldIndex] = p;
					PlayerUpdated?.Invoke(this, new EventArg<MatchingRoomPlayersEvent.Element>(p));
				}
				else
				{
					_players.Add(p);
					PlayerAdded?.Invoke(this, new EventArg<MatchingRoomPlayersEvent.Element>(p));
				}
			}
		}

		void IPhotonEventsHandler.HandleUpdate() { }
	}
}
