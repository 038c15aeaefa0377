/*
 * Network access for the client. It connects with a legacy auth key, an existing user's token or
 * as a new user, reconnects, and leaves the lobby with a completion callback. It exposes the
 * client, the server host and type, and reactive internet status. It also has switches for
 * updating and internet checks, and a pause event.
 */
using System;
using QuaneRel.Client;
using UniRx;
using UnityClient.Unsorted;

namespace UnityClient
{
	public interface INetworkManager : IDestoyable
	{
		string Host { get; set; }
		ServerType ServerType { get; }
		void LegacyConnect(string authKey);
		void ConnectWithExistingUser(byte[] token);
		void ConnectWithNewUser();
		bool Reconnect();
		void LeaveLobby(Action handler);
		QuaneRel.Client.QuaneRelClient Client { get; }
		bool EnableUpdate { get; set; }
		bool EnableCheckInternetConnection { set; }
		ReactiveProperty<bool> IsInternetConnected { get; }

		event Action<bool> OnGamePause;
	}
}
