/*
 * Sends chat messages and raises an event for incoming ones. Global and lobby messages go out as
 * the shared chat operation, and guild-or-friends messages are handed to the lobby service.
 * Private messages need the overload that takes a receiver id. Incoming chat events are decoded
 * and passed to OnChatMessageReceived subscribers.
 */
namespace QuaneRel.Client
{
	using System;

	using ExitGames.Client.Photon;
	using QuaneRel.Client.Guild;
	using QuaneRel.Client.Serialization;
	using QuaneRel.Events;
	using QuaneRel.Events.Shared;
	using QuaneRel.Operations;
	using QuaneRel.Operations.Shared;

	public class ChatService : IPhotonEventsHandler
	{
		private readonly QuaneRelClient _client;

		public QuaneRelClient Client { get { return _client; } }

		/// <summary>
		/// Raised from TryHandleEvent for each incoming chat event; with no subscribers the event
		/// is still decoded and then dropped.
		/// </summary>
		public event Action<ChatMessageEvent> OnChatMessageReceived;

		internal ChatService(QuaneRelClient client)
		{
			if (client == null) throw new ArgumentNullException("client");

			_client = client;
		}

        public void SendChatMessage(string message, ChatMessageType type)
        {
            switch (type)
            {
                case ChatMessageType.Global:
                case ChatMessageType.Lobby:
                case ChatMessageType.GuildOrFriends:
                    // GuildOrFriends messages go through the lobby service; global and lobby use the
                    // chat operation.
                    if (type == ChatMessageType.GuildOrFriends)
                    {
                        _client.MasterService.LobbyService.SendChatMessage(message);
                    }
                    else
                    {
                        _client.OpCustom(SharedOperationCodes.ChatMessage, new ChatMessageRequest(message, type), true, true);
                    }
                    break;
                default:
                    // Private chat is rejected here; use the overload that takes a receiver id.
                    throw new ArgumentException("Wrong type " + type, "type");
            }
        }

        /// <summary>
        /// Always sends with the private type and sets ReceiverId on the request; the receiver id
        /// is not checked here.
        /// </summary>
        public void SendChatMessage(string message, int receiverUserId)
        {
            _client.OpCustom(SharedOperationCodes.ChatMessage, new ChatMessageRequest(message, ChatMessageType.Private) { ReceiverId = receiverUserId }, true, true);
        }


        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
		{
			var evCode = photonEvent.Code;

			// Claims only the shared chat message code and returns true for it; any other code
			// returns false and is left unhandled by this service.
			switch (evCode)
			{
				case (byte)Events.SharedEventCodes.ChatMessage:
					var ev = photonEvent.Event<ChatMessageEvent>();
					OnChatMessageReceived?.Invoke(ev);
					break;
				default:
					return false;
			}


			return true;
		}

		void IPhotonEventsHandler.HandleUpdate()
		{
		}
	}
}
