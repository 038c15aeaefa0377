/*
 * Runs the guild battle lobby screen. It follows the guild battle state and the client connection
 * state, and asks the player to confirm when the battle waits for ready. After confirmation it
 * loads a guild team flag match and fills two player lists once the client reports Joined.
 * Initialize subscribes two handlers that Dispose removes, so every Initialize needs a matching
 * Dispose. The _loading flag links Load to the client state handler, so the lobby is filled only
 * for a Joined that follows a load.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Master;
using QuaneRel.InGame;
using QuaneRel.UI.Menu.Heroes;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.GameMatch;

namespace QuaneRel.Context.Menu.Orden.Lobby
{
    public class OrdenLobbyContext : EZData.Context, IInitializable, IDisposable
    {
        private readonly INetworkManager _networkManager;
        private MatchManager _matchManager;
        /// <summary>
        /// Set by Load and cleared by ShowLobby; while it is false, client state changes are
        /// ignored.
        /// </summary>
        private bool _loading;

        public OrdenLobbyContext(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        [Inject]
        public DialogPopup DialogPopup { get; set; }


        public void Initialize()
        {
            Logger.Log("_networkManager.MasterService.GuildService.BattleState " + _networkManager.Client.MasterService.GuildService.BattleState);
            // The handlers are attached before the current state is read below, so a state change
            // that comes after this point still reaches GuildService_OnBattleStateChanged.
            _networkManager.Client.MasterService.GuildService.OnBattleStateChanged += GuildService_OnBattleStateChanged;
            _networkManager.Client.OnStateChangedHandler += client_OnStateChangedHandler;

            var battleState = _networkManager.Client.MasterService.GuildService.BattleState;

            // BattleState is nullable here. The popup appears only when a state is present and
            // equals WaitingReady, the same test the change handler makes, so a screen opened
            // while the battle already waits still asks the player.
            if (battleState == GuildBattleDataEvent.BattleState.WaitingReady && battleState.HasValue)
            {
                Logger.Log("Ready to orden");

                // OnReady is handed to the popup, and from there it calls Load.
                DialogPopup.Init(OnReady, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("ORDEN_LOBBY_ARE_YOU_READY", "localization"), true, Language.Get("ORDEN_LOBBY_LAUNCH", "localization"));


            }
        }

        private void GuildService_OnBattleStateChanged(GuildBattleDataEvent.BattleState battleState)
        {
            UnityEngine.Debug.Log("MasterService.GuildService_OnBattleStateChanged");

            // Shown as Initialize shows it when the battle waits for ready, hidden in any other state.
            if (battleState == GuildBattleDataEvent.BattleState.WaitingReady)
            {
                DialogPopup.Init(OnReady, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("ORDEN_LOBBY_ARE_YOU_READY", "localization"), true, Language.Get("ORDEN_LOBBY_LAUNCH", "localization"));
            }
            else
            {
                DialogPopup.Visible = false;
            }
        }

        #region Visible
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value, false); }
        }

        #endregion

        #region SplashVisible
        private readonly Property<bool> _privateSplashVisibleProperty = new Property<bool>();

        public Property<bool> SplashVisibleProperty
        {
            get { return _privateSplashVisibleProperty; }
        }

        public bool SplashVisible
        {
            get { return SplashVisibleProperty.GetValue(); }
            set { SplashVisibleProperty.SetValue(value, false); }
        }
        #endregion

        #region SplashDepth
        private readonly Property<float> _privateSplashDepthProperty = new Property<float>();

        public Property<float> SplashDepthProperty
        {
            get { return _privateSplashDepthProperty; }
        }

        public float SplashDepth
        {
            get { return SplashDepthProperty.GetValue(); }
            set { SplashDepthProperty.SetValue(value, false); }
        }
        #endregion

        #region HeroGrid
        [Inject]
        public HeroesGridContext HeroGrid { get; set; }
        #endregion

        /// <summary>
        /// Starts the match load and returns true to the popup that calls it.
        /// </summary>
        private bool OnReady()
        {
            Load();
            return true;
        }

        /// <summary>
        /// Marks the context as loading and configures the match kernel for the guild team flag
        /// mode. It then resolves a MatchManager with that mode as its constructor argument and
        /// shows the splash at depth -10. The lobby is not shown here; that waits for the Joined
        /// state.
        /// </summary>
        public void Load()
        {
            _loading = true;

            var gameMode = GameMode.GuildTeamFlag;
            // The kernel is configured before Get, so the MatchManager is resolved from the kernel
            // set up for this mode.
            MatchKernelManager.Instance.ConfigureKernelByGameMode(gameMode);
            _matchManager = MatchKernelManager.Instance.Kernel.Get<MatchManager>(new global::Ninject.Parameters.ConstructorArgument("gameMode", gameMode));
            SplashDepth = -10;
            SplashVisible = true;
        }


        private void client_OnStateChangedHandler(object sender, global::QuaneRel.Client.ValueChangedEventArgs<global::QuaneRel.Client.ClientState> e)
        {
            // States seen before Load, or after ShowLobby has cleared the flag, are dropped, so a
            // later Joined does not add the players again.
            if (_loading)
            {
                if (e.Value == global::QuaneRel.Client.ClientState.Joined)
                {
                    ShowLobby();
                }
            }
        }

        /// <summary>
        /// Splits the current game's guild battle users by comparing each GuildId with the local
        /// guild's Id: an equal Id goes to MyOrdenPlayers, any other to EnemyOrdenPlayers. Example:
        /// with local guild Id 7 and users of guilds 7, 7 and 9, two rows go to the own list and
        /// one to the enemy list. Afterwards the splash is hidden and the lobby made visible.
        /// </summary>
        private void ShowLobby()
        {
            var myGuildId = _networkManager.Client.MasterService.GuildService.Guild.Id;

            var users = _networkManager.Client.GameService.CurrentGame.GuildBattleUsers;

            UnityEngine.Debug.Log("Lobby loaded");
 
            foreach (var user in users)
            {
                if (user.GuildId == myGuildId)
                {
                    UnityEngine.Debug.Log("My orden member " + user.Nickname);
                    MyOrdenPlayers.Add(new PlayerLobbyContext(user));
                }
                else
                {
                    UnityEngine.Debug.Log("Enemy orden member " + user.Nickname);
                    EnemyOrdenPlayers.Add(new PlayerLobbyContext(user));
                }
            }
        
            _loading = false;
            SplashVisible = false;
            Visible = true;
        }


        /// <summary>
        /// Players of the local guild, filled by ShowLobby for the view to bind.
        /// </summary>
        private readonly Collection<PlayerLobbyContext> _privateMyOrdenPlayers = new Collection<PlayerLobbyContext>();

        public Collection<PlayerLobbyContext> MyOrdenPlayers
        {
            get { return _privateMyOrdenPlayers; }
        }


        /// <summary>
        /// Players of every other guild in the battle, filled by ShowLobby.
        /// </summary>
        private readonly Collection<PlayerLobbyContext> _privateEnemyOrdenPlayers = new Collection<PlayerLobbyContext>();

        public Collection<PlayerLobbyContext> EnemyOrdenPlayers
        {
            get { return _privateEnemyOrdenPlayers; }
        }

        /// <summary>
        /// Removes the two handlers that Initialize added.
        /// </summary>
        public void Dispose()
        {
            _networkManager.Client.MasterService.GuildService.OnBattleStateChanged -= GuildService_OnBattleStateChanged;
            _networkManager.Client.OnStateChangedHandler -= client_OnStateChangedHandler;
        }
    }
}
