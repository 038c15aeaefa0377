/*
 * Owns the pool of warning indicators for ranged enemies aiming at the local hero. Configure
 * subscribes to match end, to the local actor's focus start and stop events, and to the local
 * hero's respawn. The first respawn fills the pool with one indicator per range enemy and, for a
 * ranged local hero, starts a per-frame loop that reports the hero's first aim target as its
 * FocusingTarget. Focus events from ranged enemies take or free indicators. Destroy releases them
 * and stops the loop, and Dispose removes the match-end handler.
 */
using System;
using System.Collections.Generic;
using EZData;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.Heroes.Mediators;
using UniRx;
using UnityClient;
using UnityClient.GameMatch;

namespace UI.Match.Hud.WarningIndicators
{
	public class WarningIndicatorsHandler : Context, IDisposable
	{
		private readonly Property<bool> _privateVisibleProperty = new Property<bool>(true);
		public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value); }
		}

		private readonly Collection<WarningIndicator> _privateWarningIndicators = new Collection<WarningIndicator>();
		public Collection<WarningIndicator> WarningIndicators { get { return _privateWarningIndicators; } }
		
		private LocalHeroMediator _localMediator;
		private IEnumerable<RemoteHeroMediator> _rangeEnemies;
		private readonly INetworkManager _networkManager;
		private readonly MatchManager _matchManager;
		private IDisposable _updateDisposable = Disposable.Empty;
	    
		public WarningIndicatorsHandler(INetworkManager networkManager, MatchManager matchManager)
		{
			_networkManager = networkManager;
			_matchManager = matchManager;
		}

        public void Configure(LocalHeroMediator localMediator, IEnumerable<RemoteHeroMediator> rangeEnemies)
		{
			_networkManager.Client.GameService.OnMatchFinished += Destroy;

			_localMediator = localMediator;
            _rangeEnemies = rangeEnemies;
            
			_localMediator.LocalActor.OnStartFocusOnYouAsTarget += OnStartFocusOnYouAsTarget;
			_localMediator.LocalActor.OnStopFocusOnYouAsTarget += OnStopFocusOnYouAsTarget;
	        
			_localMediator.Hero.OnRespawned += OnRespawned;
		}
		
		private void OnRespawned()
		{
			// The pool size is fixed at the count of _rangeEnemies on the first respawn; later
			// respawns only reset it.
			if (WarningIndicators.ItemsCount == 0)
			{
				foreach (var _ in _rangeEnemies)
				{
					WarningIndicators.Add(new WarningIndicator());
				}
			}
			else
			{
				for (int i = 0; i < WarningIndicators.ItemsCount; i++)
				{
					var wi = WarningIndicators.GetItem(i);
					wi.Release();
				}
			}
			
			// Unsubscribes itself, so the pool setup and the loop start run once per Configure.
			_localMediator.Hero.OnRespawned -= OnRespawned;
	        
			// A melee local hero gets indicators but no focus loop.
			if (_localMediator.Hero.Melee == true)
			{
				return;
			}
			
			// Frames where the local hero is dead are skipped, leaving FocusingTarget unchanged.
			_updateDisposable = Observable
				.EveryUpdate()
				.Where(v => !_localMediator.Hero.IsDead.Value)
				.Subscribe(_ =>
				{
					// No current game means the match is over, so clear the target and end the
					// loop.
					if (_networkManager.Client.GameService.CurrentGame == null)
					{
						_localMediator.LocalActor.FocusingTarget = null;
						_updateDisposable.Dispose();
		                
						return;
					}
		            
					if (_localMediator.AimManager.CurrentTargets.Count > 0)
					{
						// Only the first current target is reported.
						_localMediator.LocalActor.FocusingTarget =
							(QuaneRelRoomActor) _networkManager.Client.GameService.CurrentGame.GetPlayer(
								_localMediator.AimManager.CurrentTargets[0].ActorId);
					}
					else
					{
						_localMediator.LocalActor.FocusingTarget = null;
					}
				});
		}
		
		private void OnStartFocusOnYouAsTarget(QuaneRelRoomActor enemy)
		{
			if (enemy.Info.Character.Class.Melee)
			{// if enemy is melee skip it
				return;
			}
			SimpleLogger.Logger.Log(this, "OnStartFocusOnYouAsTarget -> enemy class " + enemy.Info.Character.Class.Name + ", enemy id = " + enemy.ID);

			for (int i = 0; i < WarningIndicators.ItemsCount; i++)
			{
				var wi = WarningIndicators.GetItem(i);

				// The first free indicator is taken, and if all are in use the enemy gets none. An
				// enemy without a remote mediator leaves the slot free.
				if (wi.Enemy == null)
				{
					SimpleLogger.Logger.Log(this, "OnStartFocusOnYouAsTarget -> set enemy " + enemy.ID + "to wi with index " + i);
					
					wi.LocalHero = _localMediator.Hero;

					if (_matchManager.RemoteMediators.ContainsKey(enemy.ID))
					{
						wi.Activate(_matchManager.RemoteMediators[enemy.ID].Hero);
					}
					break;
				}
			}
		}
		
		private void OnStopFocusOnYouAsTarget(QuaneRelRoomActor enemy)
		{
			if (enemy.Info.Character.Class.Melee)
			{// if enemy is melee skip it
				return;
			}
			
			SimpleLogger.Logger.Log(this, "OnStopFocusOnYouAsTarget -> enemy class " + enemy.Info.Character.Class.Name + ", enemy id = " + enemy.ID);
			
			for (int i = 0; i < WarningIndicators.ItemsCount; i++)
			{
				var wi = WarningIndicators.GetItem(i);

				// Every indicator tracking this enemy is released, not just the first.
				if (wi.Enemy != null && wi.Enemy.ActorId == enemy.ID)
				{
					SimpleLogger.Logger.Log(this, "OnStopFocusOnYouAsTarget -> release wi with index " + i);
					wi.Release();
				}
			}
		}
		
		public void Destroy()
		{
			foreach (var wi in WarningIndicators.Items)
			{
				wi.Release();
			}

			if (_localMediator != null)
			{
				_localMediator.LocalActor.OnStartFocusOnYouAsTarget -= OnStartFocusOnYouAsTarget;
				_localMediator.LocalActor.OnStopFocusOnYouAsTarget -= OnStopFocusOnYouAsTarget;
			}

			_updateDisposable.Dispose();
		}

		public void Dispose()
		{
			// Destroy leaves its own match-end subscription in place, so it stays attached until
			// Dispose.
			_networkManager.Client.GameService.OnMatchFinished -= Destroy;
		}
		
	}
}
