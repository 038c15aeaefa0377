/*
 * Holds the league data and the extra league coin reward shown on the score screen, as
 * EZData-bindable values. Configure hides the block and builds a new LeagueInfo from the current
 * user's database entity. SetReward later copies the coin part of the match's league reward into
 * ExtraReward.
 */
#region using directives

using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.UI.Menu.Leagues;
using Ninject;
using UnityClient;

#endregion

namespace UI.Menu.Score.Handlers
{
    public class ScoreLeagueHandler : IConfigurable
    {
        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Kept in a variable context rather than a plain field, so bindings follow CurLeague when
        /// it is replaced. It stays null until Configure runs.
        /// </summary>
        public readonly VariableContext<LeagueProgress.LeagueInfo> CurLeagueEzVariableContext = new VariableContext<LeagueProgress.LeagueInfo>(null);

        private readonly Property<int> _privateExtraRewardProperty = new Property<int>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public ScoreLeagueHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void Configure()
        {
            Visible = false;

            CurLeague = new LeagueProgress.LeagueInfo(_networkManager.Client.User.DbEntity, _networkManager, 0);
        }

        public LeagueProgress.LeagueInfo CurLeague
        {
            get { return CurLeagueEzVariableContext.Value; }
            set { CurLeagueEzVariableContext.Value = value; }
        }

        public Property<int> ExtraRewardProperty
        {
            get { return _privateExtraRewardProperty; }
        }

        public int ExtraReward
        {
            get { return ExtraRewardProperty.GetValue(); }
            set { ExtraRewardProperty.SetValue(value); }
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        public void SetReward(QuaneRel.MatchResults matchResults)
        {
            // Only the coins are taken from the league reward; nothing else in it is read here.
            ExtraReward = matchResults.LeagueReward.Coins;
        }
    }
}
