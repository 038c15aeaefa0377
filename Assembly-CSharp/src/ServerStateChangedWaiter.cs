/*
 * Tutorial event waiter that fires when the network client reaches the ClientState set in State.
 * Subscribe hooks the client's state-change event, whose handler reposts each change as a
 * ServerStateChangedMessage on the global bus. The waiter also listens for that message and raises
 * its event only when the state matches.
 */
using System;
using QuaneRel.Client;
using UnityClient;
using UnityClient.Messaging;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

public class ServerStateChangedWaiter : BaseEventWaiters, IHandleMessage<ServerStateChangedMessage>
{
	/// <summary>
	/// Target state; messages with any other state are logged and ignored.
	/// </summary>
	public ClientState State;

	private INetworkManager _networkManager;
	
	public void Handle(object sender, ServerStateChangedMessage message)
	{
		Debug.LogFormat("[ServerStateChangedWaiter] Handle - OK");

		if ( message.State == State ) 
		{
			RaiseEvent();
		}
	}

	public override void Subscribe()
	{
		Debug.LogFormat("[ServerStateChangedWaiter] Subscribe - OK");

		_networkManager = NetworkManager.Instance;
        _networkManager.Client.OnStateChangedHandler += Client_OnStateChangedHandler;

		MessageBus.Global.Subscribe<ServerStateChangedMessage>(this);
	}

	public override void Unsubscribe()
	{
		Debug.LogFormat("[ServerStateChangedWaiter] Unsubscribe - OK");

		_networkManager = NetworkManager.Instance;
        // Detaches from whatever client NetworkManager.Instance returns now, which is the one
        // hooked in Subscribe only if both are unchanged.
        _networkManager.Client.OnStateChangedHandler -= Client_OnStateChangedHandler;

		MessageBus.Global.Unsubscribe<ServerStateChangedMessage>(this);
	}



    private void Client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
	{
		Debug.LogFormat("[ServerStateChangedWaiter] Client_OnStateChangedHandler - state is: {0}", e.Value);

		MessageBus.Global.Post(sender, new ServerStateChangedMessage(e.Value));
	}
}
