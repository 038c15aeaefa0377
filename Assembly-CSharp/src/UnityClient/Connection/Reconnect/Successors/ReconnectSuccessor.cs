/*
 * Drives automatic reconnection after a lost connection. Start either hands off straight to Failor
 * for two disconnect causes, or turns on the loading bar and calls TryReconnect. Each TryReconnect
 * asks the network manager to reconnect, counts the attempt and schedules the next call on a UniRx
 * timer. The client's state-change handler ends the cycle on Authenticated or ConnectedToMaster by
 * starting Successor. If the attempts are used up, TryReconnect starts Failor instead. The
 * Activated flag is shared by all of these paths, and once it is false, both pending timer
 * callbacks and state changes are ignored.
 */
using System;
using QuaneRel.Client;
using UniRx;
using UnityClient;
using UnityClient.Common;
using UnityClient.Connection.Interfaces;
using UnityClient.Management;
using UnityClient.Unsorted;
using UnityEngine;
using logger = SimpleLogger.Logger;

namespace UnityClient.Connection.Reconnect.Successors
{
	public class ReconnectSuccessor : ISuccessor, IDestoyable
	{
		private const int attempts_max = 3;

		private readonly INetworkManager _networkManager;
		private readonly IApplicationStateConteroller _stateConteroller;
		private readonly IConnectionManager _connectionManager;
		private readonly LoadingBarContext _loadingBar;

		/// <summary>
		/// Retry delays, indexed by Attempts - 1: after attempt 1 the next try comes in 2000 ms,
		/// after attempt 2 in 6000 ms, after attempt 3 in 10000 ms.
		/// </summary>
		private float[] millisecondsToTry = new float[]{2000, 6000, 10000};

		private IDisposable _disposable = Disposable.Empty;
		
		#region Events

		public readonly ReactiveProperty<int> Attempts = new ReactiveProperty<int>();

		public event Action OnDisconnected;
		public event Action OnConnected;
		public Action<ClientState> OnStateChanged;
		public Action<int> OnTryReconnect; 
		#endregion


		public ReconnectSuccessor(INetworkManager networkManager, IApplicationStateConteroller stateConteroller, IConnectionManager connectionManager, LoadingBarContext loadingBar)
		{
			_connectionManager = connectionManager;
			_networkManager = networkManager;
			_stateConteroller = stateConteroller;
			_loadingBar = loadingBar;
		}

		private void client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
		{
			if(!Activated)
				return;

			if(OnStateChanged != null)
				OnStateChanged(e.Value);

			// With all attempts used up, falling back to Disconnected counts as a final disconnect.
			if (Attempts.Value == attempts_max && e.Value == ClientState.Disconnected)
			{
				logger.Log<ReconnectSuccessor>("OnDisconnected");
				if (OnDisconnected != null)
				{
					OnDisconnected();
				}
				_loadingBar.SetLoading(false);
			}

			// Any state other than the two connected ones leaves the cycle running and the pending
			// timer in place.
			if (e.Value != ClientState.Authenticated && e.Value != ClientState.ConnectedToMaster)
				return;

			if (OnConnected != null)
			{
				OnConnected();
			}
			logger.Log<ReconnectSuccessor>("Connected");
			// Cancels the pending retry timer, so no further TryReconnect call fires after
			// success.
			_disposable.Dispose();
			if (Successor != null)
				Successor.Start();
			_loadingBar.SetLoading(false);
			Activated = false;
			// Even after a successful reconnect, the app returns to the main menu when the
			// controller rejects the new state.
			if (!_stateConteroller.ClientStateIsValid(e.Value))
				_stateConteroller.LoadMainMenu();
		}

		public void TryReconnect()
		{
			if (!Activated)
				return;

			// Without internet only OnDisconnected is raised; no timer is scheduled, so retries
			// stop while Activated stays true.
			if (!_networkManager.IsInternetConnected.Value)
			{
				if (OnDisconnected != null)
					OnDisconnected();

				return;
			}
			
			
			if (_connectionManager.IsUserExists)
			{
				// Removing before adding keeps exactly one subscription no matter how many
				// attempts run.
				_networkManager.Client.OnStateChangedHandler -= client_OnStateChangedHandler;
				_networkManager.Reconnect();
				Attempts.Value++;
				logger.Log<ReconnectSuccessor>(string.Format("TryConnect -> Attempts.Value = {0}",Attempts.Value));
				_networkManager.Client.OnStateChangedHandler += client_OnStateChangedHandler;
				_disposable.Dispose();

				if (Attempts.Value <= attempts_max)
				{
					// Attempts is at least 1 here, so the index is 0 to 2 and stays inside
					// millisecondsToTry.
					_disposable = Observable.Timer(TimeSpan.FromMilliseconds(millisecondsToTry[Attempts.Value - 1])).Subscribe(_ => {
					  TryReconnect();
				   });

				}
				else
				{	
					Activated = false;
					if (Failor != null)
						Failor.Start();
				}
				// On the fourth call Attempts reaches 4 and is pulled back to 3, so observers of
				// the reactive property see 4 and then 3.
				Attempts.Value = Mathf.Clamp(Attempts.Value,1,attempts_max);
				if (OnTryReconnect != null)
					OnTryReconnect(Attempts.Value);
			}
			else
			{
				Debug.LogError("IsUserExists == false!!");
			}
		}

		#region ISuccessor implementation

		public event Action OnActivated;
		public bool Activated { get; private set; }

		public void Start()
		{	
			logger.Log();
			// These two causes skip reconnection entirely and go straight to the failure chain.
			if (_networkManager.Client.DisconnectedCause == DisconnectCause.ClientSeatedTimeout ||
			    _networkManager.Client.DisconnectedCause == DisconnectCause.UserCreationFailed)
			{
				if (Failor != null)
					Failor.Start();
				return;
			}
			if (OnActivated != null)
				OnActivated();
			Activated = true;
			Attempts.Value = 0;
			_loadingBar.SetLoading(true,"Trying reconnect to the server");
			TryReconnect();
		}

		public ISuccessor Successor { private get; set; }
		public ISuccessor Failor { private get; set; }

		#endregion

		/// <summary>
		/// Detaches from the client and cancels any pending retry; needed because the timer and
		/// handler otherwise outlive this object.
		/// </summary>
		public void Destroy()
		{
			_networkManager.Client.OnStateChangedHandler -= client_OnStateChangedHandler;
			_disposable.Dispose();
		}

	}
}
