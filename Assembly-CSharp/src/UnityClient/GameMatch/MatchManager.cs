/*
 * Runs the client side of one battle. StartBattle attaches to the game service and confirms the
 * start, and the start handler then watches for players leaving and posts BattleStartMessage.
 * Configure needs SetThrowablePool and a current game. It builds the local hero first, then one
 * remote mediator per other player, filling Heroes by actor id and registering enemies as aim
 * targets. Match finish posts BattleEndMessage, stops the local hero and tears down remote
 * mediators, while DestroyAll also destroys the local mediator. Heroes and RemoteMediators are
 * shared state that the teardown paths edit.
 */
using DG.Tweening;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using static QuaneRel.Client.GameService;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Game;
using QuaneRel.Heroes.Mediators;
using QuaneRel.Pools;
using QuaneRel.Utils;
using SimpleLogger;
using System.Collections.Generic;
using System.Linq;
using UnityClient.GameMatch.Loot;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Messaging;
using UnityClient.PoolManager;
using UniRx;
using System;
using MatchItems.Traps;
using UnityClient.Heroes.Models;

namespace UnityClient.GameMatch
{
    public class MatchManager
    {
        private readonly INetworkManager _networkManager;
        private readonly LootManager _lootManager;
        /// <summary>
        /// Starts as Disposable.Empty so DestroyAll can dispose it even when Configure never ran.
        /// </summary>
        private IDisposable _localHeroDisposable = Disposable.Empty;

        /// <summary>
        /// Maps actor id to hero for local and remote players alike. Dictionary.Add in the
        /// initialise methods throws on a repeated actor id, so Configure must not run twice
        /// without DestroyAll in between.
        /// </summary>
        private readonly Dictionary<int, Hero> _heroes = new Dictionary<int, Hero>(); 

        private readonly Dictionary<int, RemoteHeroMediator> _remoteMediators = new Dictionary<int, RemoteHeroMediator>();
        
        private readonly HeroesFactory _heroesFactory;
        private readonly TrapManager _trapManager;
        private IThrowablePool _throwablePool;

        public MatchManager(INetworkManager networkManager, LootManager lootManager, HeroesFactory heroesFactory
            , TrapManager trapManager)
        {
            _networkManager = networkManager;
            _lootManager = lootManager; 
            _heroesFactory = heroesFactory;
            _trapManager = trapManager;
        }

        public LocalHeroMediator LocalMediator { get; private set; }

        public Dictionary<int, Hero> Heroes
        {
            get { return _heroes; }
        }

        public Dictionary<int, RemoteHeroMediator> RemoteMediators
        {
            get { return _remoteMediators; }
        }

        public void SetThrowablePool(IThrowablePool throwablePool)
        {
            _throwablePool = throwablePool;
        }

        public void StartBattle()
        {
            // Handlers are attached before ConfirmGameStart, so a start or finish raised in reply
            // already finds them; Convert.ToByte(100f) passes the byte 100.
            _networkManager.Client.GameService.OnGameStarted += OnGameStarted;
            _networkManager.Client.GameService.OnMatchFinished += client_OnMatchFinished;
            _networkManager.Client.GameService.ConfirmGameStart(Convert.ToByte(100f));
        }

        public void Configure()
        {
            Logger.Log<MatchManager>("Players count = " + _networkManager.Client.GameService.CurrentGame.PlayerCount);
            // The local player must be built first, because each remote mediator reads
            // LocalMediator.Hero.Transform and registers with LocalMediator.AimManager.
            InitializeLocalPlayer();
            InitializeRemotePlayers();

            ConfigureRemoteBillboards();
            _trapManager.Configure(_networkManager.Client.GameService.CurrentGame);
            // Each change of the local hero's IsDead value then runs OnLocalHeroDeadOrAlive,
            // keeping remote HUDs in step with the local hero.
            _localHeroDisposable = LocalMediator.Hero.IsDead.Subscribe(OnLocalHeroDeadOrAlive);
        }

        public Hero GetHeroByActorId(int actorId)
        {
            Hero hero;
            // Returns null, not an exception, for an unknown actor id.
            return _heroes.TryGetValue(actorId, out hero) ? hero : null;
        }

        public void DestroyAll()
        {
            // Can run after client_OnMatchFinished. Remote mediators are then already cleared, and
            // in C# removing handlers that are no longer attached has no effect.
            _trapManager.Deactivate();
            _localHeroDisposable.Dispose();
            _heroes.Clear();
            DestroyRemoteControllers();
            DestroyLocalHeroMediator();
            UnsubscribeEvents();
        }

        void OnGameStarted()
        {
            // The cast to Room throws InvalidCastException if CurrentGame is of another type.
            var room = (Room)_networkManager.Client.GameService.CurrentGame;
            room.OnPlayerRemoved += CurrentGame_OnPlayerRemoved;
            
            ((IMessageBusPoster)MessageBus.Global).Post(this, new BattleStartMessage());
        }

        void CurrentGame_OnPlayerRemoved(Player player)
        {
            Logger.Log("Player " + player.ID + " left game");
            RemoteHeroMediator mediator;
            // Only players with a remote mediator are handled; the local player or an already
            // removed ID falls through without effect.
            if (_remoteMediators.TryGetValue(player.ID, out mediator) && mediator != null)
            {
                // The mediator entry is removed from _remoteMediators, so teardown and death
                // toggles no longer reach it later.
                _heroes.Remove(player.ID);
                _remoteMediators.Remove(player.ID);
                mediator.Destroy();
                // The hero is also taken out of the local aim targets so it can no longer be
                // selected.
                LocalMediator.AimManager.RemovePotentialTarget(mediator.Hero);
            }
        }

        private List<UserAbility> GetSelectedAbilitiesByClassId(int classId)
        {
            var userAbilities = _networkManager.Client.User.DbEntity.Abilities;
            // Keeps the user's abilities that are marked selected and whose static ability entry
            // belongs to classId, looking each AbilityId up in StaticData.Abilities.
            return userAbilities.Where(ua => _networkManager.Client.StaticData.Abilities[ua.AbilityId.Value].DbEntity.Class.Id == classId && ua.IsSelected).ToList();
        }

        private void InitializeLocalPlayer()
        {
            var localActor = _networkManager.Client.GameService.CurrentGame.LocalPlayer;

            Logger.Log("Create local player with id = " + localActor.Info.Character.ClassId + ", team id = " + localActor.TeamId);

            var throwableObjectType = localActor.Info.Character.Class.GetThrowableTypeByClass();

            // Four throwables of the class's type are added to the shared pool for every hero,
            // local and remote, so a six-player match adds 24 in all.
            _throwablePool.AddThrowablesByType(throwableObjectType, 4);
            LocalMediator = _heroesFactory.CreateLocalMediator(localActor, throwableObjectType);

            var localAbilities = GetSelectedAbilitiesByClassId(localActor.Info.Character.ClassId);

            LocalMediator.Hero.AbilityHandler.LoadAbilities(localAbilities);
            LocalMediator.Hero.AbilitySettings = _networkManager.Client.StaticData.Abilities;
            _heroes.Add(LocalMediator.Hero.ActorId, LocalMediator.Hero);
        }

        private void InitializeRemotePlayers()
        {
            foreach (QuaneRelRoomActor actor in _networkManager.Client.GameService.CurrentGame.Players)
            {
                if (actor.IsLocal)
                {
                    continue;
                }
                Logger.Log("Create remote player wih id = " + actor.Info.Character.ClassId + 
                    ", team id = " + actor.TeamId);
                // A remote player is an ally when its TeamId equals the local player's; only
                // enemies become aim targets below.
                var isAlly = (_networkManager.Client.GameService.CurrentGame.LocalPlayer).TeamId == actor.TeamId;
                var throwableObjectType = actor.Info.Character.Class.GetThrowableTypeByClass();
                
                _throwablePool.AddThrowablesByType(throwableObjectType, 4);
                RemoteHeroMediator mediator = _heroesFactory.CreateRemoteMediator(actor, isAlly, throwableObjectType);

                _remoteMediators.Add(actor.ID, mediator);
                mediator.Hero.AbilitySettings = _networkManager.Client.StaticData.Abilities;
                
                mediator.HeroHudController.LocalHeroTransform = LocalMediator.Hero.Transform;

                if (!isAlly)
                {
                    LocalMediator.AimManager.AddPotentialTarget(mediator.Hero);
                }
                _heroes.Add(mediator.Hero.ActorId, mediator.Hero);
            }
        }

        void client_OnMatchFinished()
        {
            ((IMessageBusPoster)MessageBus.Global).Post(this, new BattleEndMessage());
            // Guarded because the finish can arrive before Configure has created the local
            // mediator.
            if(LocalMediator != null)
                LocalMediator.StopUpdate();
            UnsubscribeEvents();
            // The local mediator is kept here and destroyed only by DestroyAll.
            DestroyRemoteControllers();
        }

        void DestroyRemoteControllers()
        {
            for (int i = 0; i < _remoteMediators.Count; i++)
            {
                // Destroy runs on each mediator before Clear empties the dictionary, so no
                // mediator is dropped without teardown.
                _remoteMediators.ElementAt(i).Value.Destroy();
            }
            _remoteMediators.Clear();
        }

        void DestroyLocalHeroMediator()
        {
            if (LocalMediator != null)
            {
                LocalMediator.Destroy();
            }
        }

        void UnsubscribeEvents()
        {
            _networkManager.Client.GameService.OnGameStarted -= OnGameStarted;
            _networkManager.Client.GameService.OnMatchFinished -= client_OnMatchFinished;

            // CurrentGame may already be null when leaving, so the player-removed handler is
            // detached only while a game is still present.
            if (_networkManager.Client.GameService.CurrentGame != null)
            {
                var room = (Room)_networkManager.Client.GameService.CurrentGame;
                room.OnPlayerRemoved -= CurrentGame_OnPlayerRemoved;
            }
        }

        void OnLocalHeroDeadOrAlive(bool isDead)
        {
            // On death every remote HUD is hidden and stops updating.
            if (isDead)
            {
                for (int i = 0; i < _remoteMediators.Count; i++)
                {
                    RemoteHeroMediator mediator = _remoteMediators.ElementAt(i).Value;
                    mediator.HeroHudController.UpdateEnabled = false;
                    mediator.HeroHudController.Visible = false;
                }
            }
            else
            {
                for (int i = 0; i < _remoteMediators.Count; i++)
                {
                    RemoteHeroMediator mediator = _remoteMediators.ElementAt(i).Value;
                    mediator.HeroHudController.UpdateEnabled = true;
                    // On revival, HUD updating resumes for all remote heroes. A HUD is shown again
                    // only if that hero's CharacterClassId is not 10, it is alive and
                    // CanBeTargeted is true.
                    if (mediator.Hero.CharacterClassId != 10 && !mediator.Hero.IsDead.Value && mediator.Hero.CanBeTargeted.Value)
                    {
                        mediator.HeroHudController.Visible = true;
                    }
                }
            }
        }

        void ConfigureRemoteBillboards()
        {
        }
    }
}
