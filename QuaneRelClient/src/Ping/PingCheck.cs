/*
 * Measures one server's round-trip time with a Photon peer. PingCheck counts as a success once the
 * client has been connected for the required time, and it then takes that round-trip time. It
 * gives up when the timeout runs out, and its stopwatch starts when the object is built.
 * PingClient pumps the peer on each Update, reconnects while disconnected, and adds up the time
 * spent connected.
 */
using System;
using System.Diagnostics;
using ExitGames.Client.Photon;

namespace QuaneRel.Client.Ping {
	internal class PingCheck : IDisposable {
		public const int DefaultRequiredTime = 500;
		public const int DefaultTimeout = 5000;
		
		private readonly int _requiredTime;
		private readonly int _timeout;
		
		private readonly PingClient _client;
		private bool _disposed;
		/// <summary>
		/// Stays null after a timeout, a connection error or an early Dispose.
		/// </summary>
		public Int32? RoundTripTime { get; private set; }
		public bool IsFinished {
			get {
				return _disposed;
			}
		}
		public string ServerAddress {
			get {
				return _client.ServerAddress;
			}
		}
		private readonly Stopwatch _timeoutWatch = Stopwatch.StartNew();
		
		public PingCheck(string serverAddress, IPhotonPeerFactory peerFactory, int requiredTime = DefaultRequiredTime, int timeout = DefaultTimeout) {
			_requiredTime = requiredTime;
			_timeout = timeout;
			_client = new PingClient(serverAddress, peerFactory);
		}
		
		public void Update() {
			if (_disposed) {
				return;
			}
			_client.Update();
			
			if (_client.ConnectedTime >= _requiredTime) {
				RoundTripTime = _client.RoundTripTime;
				_client.Dispose();
				_disposed = true;
				return;
			}
			
			// A timeout of zero or less turns the limit off.
			if (_timeout > 0 && _timeoutWatch.ElapsedMilliseconds > _timeout) {
				_client.Dispose();
				_disposed = true;
			}
		}
		
		public void Dispose() {
			if (_disposed) {
				return;
			}
			_client.Dispose();
			_disposed = true;
		}
	}
	
	internal class PingClient : IDisposable {
		private readonly Stopwatch _connectedFrom = new Stopwatch();
		private readonly string _serverAddress;
		private readonly IPhotonPeer _peer;
		private int _previousElapsedValue;
		private bool _error;
		private bool _disposed;
		
		public string ServerAddress {
			get {
				return _serverAddress;
			}
		}
		
		public PingClient(string serverAddress, IPhotonPeerFactory photonPeerFactory) {
			if (photonPeerFactory == null) {
				throw new ArgumentNullException("photonPeerFactory");
			}
			if (serverAddress == null) {
				throw new ArgumentNullException("serverAddress");
			}
			
			_serverAddress = serverAddress;
			// The listener ignores every callback, because only the peer's state and round-trip
			// time are read.
			_peer = photonPeerFactory.CreatePhotonPeer(new PeerListener());
			_peer.TimePingInterval = 75;
		}
		
		public int? RoundTripTime { get; private set; }
		
		public int ConnectedTime { get; private set; }
		
		public void Update() {
			if (_disposed) {
				return;
			}
			while (_peer.DispatchIncomingCommands());
			while (_peer.SendOutgoingCommands());
			
			// In states other than Connected and Disconnected, such as while connecting, the call
			// only waits.
			switch (_peer.PeerState) {
			case PeerStateValue.Disconnected:
				// Resetting here makes the next connection start a fresh delta, while
				// ConnectedTime keeps the total from earlier connections.
				_connectedFrom.Reset();
				// After one failed connect, the client makes no more attempts.
				if (_error) {
					return;
				}
				try {
					if (!_peer.Connect(_serverAddress)) {
						_error = true;
					}
				} catch {
					_error = true;
				}
				if (_error) {
					Dispose();
				}
				return;
			case PeerStateValue.Connected:
				break;
			default:
				return;
			}
			// The first connected tick only starts the watch. Later ticks add the change since the
			// previous tick, so readings of 40 and then 110 ms give ConnectedTime values of 40 and
			// then 110.
			if (!_connectedFrom.IsRunning) {
				_connectedFrom.Start();
				_previousElapsedValue = 0;
			} else {
				var newElapsedValue = (int)_connectedFrom.ElapsedMilliseconds;
				ConnectedTime += newElapsedValue - _previousElapsedValue;
				_previousElapsedValue = newElapsedValue;
			}
			// A value of zero means no measurement yet, so it is not copied.
			if (_peer.RoundTripTime > 0) {
				RoundTripTime = _peer.RoundTripTime;
			}
		}
		
		public void Dispose() {
			// The flag is set before disconnecting, and a failing Disconnect is swallowed, so
			// Update stops either way.
			_disposed = true;
			try {
				_peer.Disconnect();
			} catch {
			}
		}
		
		private class PeerListener : IPhotonPeerListener {
			public void DebugReturn(DebugLevel level, string message) {
			}
			public void OnOperationResponse(OperationResponse operationResponse) {
			}
			public void OnStatusChanged(StatusCode statusCode) {
			}
			public void OnEvent(EventData eventData) {
			}
		}
	}
}
