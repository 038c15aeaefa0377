/*
 * When the window becomes active, asks the tournament-top loader for new data. Once that loader
 * reports, fills the bound list through the users or the guilds loader, depending on the current
 * board. The grid controller and both loaders are found only on the first fill and reused
 * afterwards. Switching boards while the window is active refills from them at once, without a new
 * request.
 */
using EZData;
using Ninject;
using QuaneRel.Leaderboards.Loaders;
using QuaneRel.Operations.Master;
using QuaneRel.UI.Menu.Tables;
using UnityEngine;

namespace QuaneRel.UI.Menu.Leagues
{
    /// <summary>
    /// The league window ("Panel - League"): the player's league table or the clan's, filled from
    /// the tournament top each time the window opens or the board is switched.
    /// </summary>
    public class LeagueContext : EZData.Context
    {
        private readonly IKernel _kernel;
        private readonly TournamentTopLoader _tournamentTopLoader;
        private LeagueUsersLoader _usersLoader;
        private LeagueGuildsLoader _guildsLoader;
        private readonly Collection<EZData.Context> _items = new Collection<EZData.Context>();
        private LeaderboardsGridController _gridController;

        public readonly VariableContext<EZData.Context> MyDataEzVariableContext = new VariableContext<EZData.Context>(null);

        public LeagueContext(IKernel kernel, TournamentTopLoader tournamentTopLoader)
        {
            _kernel = kernel;
            _tournamentTopLoader = tournamentTopLoader;
            // Starts on the player board, which matches the initial true of IsPlayerBoardProperty.
            SearchType = SearchTypes.Player;
            ActiveProperty.OnChange += () =>
            {
                if (ActiveProperty.GetValue())
                {
                    Load();
                }
            };
        }

        public Collection<EZData.Context> Items
        {
            get { return _items; }
        }

        public SearchTypes SearchType { get; private set; }

        public void SwitchSearchType()
        {
            // Toggles between Player and Orden. When the window is inactive, the next activation
            // loads and fills the new board.
            SearchType = SearchType == SearchTypes.Player ? SearchTypes.Orden : SearchTypes.Player;
            IsPlayerBoard = SearchType == SearchTypes.Player;
            if (ActiveProperty.GetValue())
            {
                Fill();
            }
        }

        /// <summary>
        /// Asks for a fresh tournament top; the table is filled when it arrives.
        /// </summary>
        private void Load()
        {
            // Removing the handler before adding it keeps a single handler even if the window
            // opens twice before the top arrives.
            _tournamentTopLoader.OnLoaded -= TournamentTopLoader_OnLoaded;
            _tournamentTopLoader.OnLoaded += TournamentTopLoader_OnLoaded;
            _tournamentTopLoader.Load();
        }

        private void TournamentTopLoader_OnLoaded(GetTournamentTopResponse top)
        {
            // The handler removes itself, so it runs once; the response is not read and serves
            // only as the signal to fill.
            _tournamentTopLoader.OnLoaded -= TournamentTopLoader_OnLoaded;
            Fill();
        }

        private void Fill()
        {
            // The loaders and the grid are looked up when the window is first filled.
            if (_gridController == null)
            {
                // Needs an active object named Panel - League in the scene at the first fill,
                // since GameObject.Find skips inactive objects.
                _gridController = GameObject.Find("Panel - League").GetComponentInChildren<LeaderboardsGridController>();
                _usersLoader = _kernel.Get<LeagueUsersLoader>();
                _guildsLoader = _kernel.Get<LeagueGuildsLoader>();
            }

            // The list and the grid's user index are reset before the chosen loader refills them,
            // so rows from the other board do not remain.
            _items.Clear();
            _gridController.UserItemIndex = -1;
            if (SearchType == SearchTypes.Player)
            {
                _usersLoader.Configure(_gridController);
                _usersLoader.LoadMyData(MyDataEzVariableContext);
                _usersLoader.LoadAll(_items);
            }
            else
            {
                _guildsLoader.Configure(_gridController);
                _guildsLoader.LoadMyData(MyDataEzVariableContext);
                _guildsLoader.LoadAll(_items);
            }
        }

        private readonly Property<bool> _privateActiveProperty = new Property<bool>();
        public Property<bool> ActiveProperty { get { return _privateActiveProperty; } }

        private readonly Property<bool> _privateIsPlayerBoardProperty = new Property<bool>(true);
        public Property<bool> IsPlayerBoardProperty { get { return _privateIsPlayerBoardProperty; } }
        public bool IsPlayerBoard
        {
            get { return IsPlayerBoardProperty.GetValue(); }
            set { IsPlayerBoardProperty.SetValue(value); }
        }
    }
}
