/*
 * Keeps the team panel's per-hero HUD entries: one for the local hero, two friendly slots and
 * three opponent slots. Configure rebuilds the slot collections, fills them from the remote hero
 * mediators in enumeration order, and subscribes to the game's PTK round-state event. When a round
 * ends, that event resets every slot. Destroy destroys all the entries and removes the
 * subscription if the game still exists.
 */
using System.Linq;
using EZData;
using QuaneRel.Client;
using QuaneRel.Events.Game;
using QuaneRel.Heroes.Mediators;
using QuaneRel.InGame;
using QuaneRel.Shared;
using Ninject;
using UI.Match.Hud.Handlers;
using UniRx;
using UnityClient;
using UnityClient.GameMatch;
using UnityClient.Heroes.Models;

namespace UI.Match.Hud
{
    public class HudTeamsContext : Context
    {
        /// <summary>
        /// Counts the local hero, so friendly slots number MAX_PLAYERS_IN_TEAM - 1 = 2 and opponent
        /// slots number 3.
        /// </summary>
        private const int MAX_PLAYERS_IN_TEAM = 3;
        private readonly INetworkManager _networkManager;
        private readonly MatchManager     _matchManager;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public readonly VariableContext<HeroHudInfo> MyHeroEzVariableContext = new VariableContext<HeroHudInfo>(null);

        [Inject]
        public HeroHudInfo MyHero
        {
            get { return MyHeroEzVariableContext.Value; }
            set { MyHeroEzVariableContext.Value = value; }
        }

        private readonly EZData.Collection<HeroHudInfo> _privateFriendlyHeroes = new EZData.Collection<HeroHudInfo>();
        public EZData.Collection<HeroHudInfo> FriendlyHeroes
        {
            get
            {
                return _privateFriendlyHeroes;
            }
        }

        private readonly EZData.Collection<HeroHudInfo> _privateOpponentHeroes = new EZData.Collection<HeroHudInfo>();
        public EZData.Collection<HeroHudInfo> OpponentHeroes
        {
            get
            {
                return _privateOpponentHeroes;
            }
        }

        public HudTeamsContext(INetworkManager networkManager, MatchManager matchManager)
	    {
            _networkManager = networkManager;
            _matchManager = matchManager;
	    }

        public void Configure()
        {
            // Every slot starts with the same revive wait time, read from the game balance data.
            int reviveTime = _networkManager.Client.StaticData.GameBalance.Match.GetReviveWaitingTime(false);

            // Clearing before adding keeps the slot counts at exactly 2 and 3 when Configure runs
            // again.
            FriendlyHeroes.Clear();
            for (var i = 0; i < MAX_PLAYERS_IN_TEAM - 1; i++)
            {
                var hero = new HeroHudInfo {ReviveTime = reviveTime, Friendly = true};
                FriendlyHeroes.Add(hero);
            }
            OpponentHeroes.Clear();
            for (var i = 0; i < MAX_PLAYERS_IN_TEAM; i++)
            {
                var hero = new HeroHudInfo { ReviveTime = reviveTime, Friendly = false };
                OpponentHeroes.Add(hero);
            }

            var currentFriendlyIndex = 0;
            var currentOpponentIndex = 0;
            // The local hero fills MyHero, so only remote heroes are placed in the slot lists,
            // split by team id.
            MyHero.SetHero(_matchManager.LocalMediator.Hero);
            foreach (var heroMediator in _matchManager.RemoteMediators.Values)
            {
                if (heroMediator.Hero.TeamId == _matchManager.LocalMediator.Hero.TeamId)
                {
                    // Heroes beyond the slot count are skipped. With three remote teammates, the
                    // first two in enumeration order fill the slots and the third is left out.
                    if (currentFriendlyIndex >= FriendlyHeroes.Count)
                        continue;

                    var heroHud = FriendlyHeroes.GetItem(currentFriendlyIndex);
                    heroHud.SetHero(heroMediator.Hero);
                    currentFriendlyIndex++;
                }
                else
                {
                    if (currentOpponentIndex >= OpponentHeroes.Count)
                        continue;

                    var heroHud = OpponentHeroes.GetItem(currentOpponentIndex);
                    heroHud.SetHero(heroMediator.Hero);
                    currentOpponentIndex++;
                }
            }

            // Removed again in Destroy, but only while CurrentGame is still non-null there.
            _networkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged += CurrentGameOnOnTeamPtkRoundStateChanged;
        }

        private void CurrentGameOnOnTeamPtkRoundStateChanged(QuaneRelGame sender, TeamPTKEvent args)
        {
            // Only a round end resets the slots; the start of a round leaves them as they are.
            if (!args.RoundBegins)
            {
                // Indexes the fixed slot counts directly, so Configure must have filled the
                // collections before this event or Destroy is reached.
                for (var i = 0; i < MAX_PLAYERS_IN_TEAM - 1; i++)
                {
                    FriendlyHeroes.GetItem(i).Reset();
                }
                for (var i = 0; i < MAX_PLAYERS_IN_TEAM; i++)
                {
                    OpponentHeroes.GetItem(i).Reset();
                }
            }
        }

        /// <summary>
        /// Destroys every slot, including slots that never received a hero, and then MyHero.
        /// </summary>
        private void DestroyHeroInfos()
        {
            for (var i = 0; i < MAX_PLAYERS_IN_TEAM - 1; i++)
            {
                FriendlyHeroes.GetItem(i).Destroy();
            }
            for (var i = 0; i < MAX_PLAYERS_IN_TEAM; i++)
            {
                OpponentHeroes.GetItem(i).Destroy();
            }

            MyHero.Destroy();
        }

        public void Destroy()
        {
            DestroyHeroInfos();
            if(_networkManager.Client.GameService.CurrentGame != null)
                _networkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged -= CurrentGameOnOnTeamPtkRoundStateChanged;

        }
	}
}
