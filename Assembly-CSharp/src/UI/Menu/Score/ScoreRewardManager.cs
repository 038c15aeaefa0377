/*
 * Drives the post-match reward sequence on the score screen. Configure keeps the match results.
 * Start then launches the first reward mover whose gain is positive, and that mover's Successor,
 * when set, carries the sequence on. Update must be called every frame: it forwards the tick to
 * each mover, XP progress mover and controller, because ScoreRewardMover only advances on these
 * calls. The four position properties expose bindable Vector3 values for the coin, crystal, user
 * XP and kills positions.
 */
using System;
using EZData;
using QuaneRel;
using QuaneRel.Db.Model.Entities;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using UI.Menu.Score.Successors;

namespace UI.Menu.Score
{
    public class ScoreRewardManager : IUpdatable
    {
        /// <summary>
        /// The four ScoreRewardMover properties are injected separately. What each one moves
        /// depends only on the SetData call it receives.
        /// </summary>
        [Inject]
        public ScoreRewardMover CoinMover { get; set; }

        [Inject]
        public ScoreRewardMover CrystalMover { get; set; }

        [Inject]
        public ScoreRewardMover UserXpMover { get; set; }

        [Inject]
        public ScoreRewardMover KillsMover { get; set; }

        [Inject]
        public UserXpProgressMover UserXpProgressMover { get; set; }

        [Inject]
        public CharacterXpProgressMover CharacterXpProgressMover { get; set; }

        [Inject]
        public UserLevelUpController UserLevelUpController { get; set; }

        [Inject]
        public CharacterSpecsController CharacterSpecsController { get; set; }

        [Inject]
        public FinishSuccessor FinishSuccsess { get; set; }
        

        /// <summary>
        /// Set by Configure and read by Start, so Configure must run first or Start throws on the
        /// null reference.
        /// </summary>
        private MatchResults _results;

        /// <summary>
        /// The backing bindable values are readonly, so anything holding one of these Property
        /// objects stays attached while the Vector3 inside it changes.
        /// </summary>
        private readonly Property<Vector3> _privateCoinPositionProperty = new Property<Vector3>();
        private readonly Property<Vector3> _privateCrystalPositionProperty = new Property<Vector3>();
        private readonly Property<Vector3> _privateUserXpPositionProperty = new Property<Vector3>();
        private readonly Property<Vector3> _privateKillsPositionProperty = new Property<Vector3>();

        public event Action OnFinished;
        
        public ScoreRewardManager()
        {
        }

        /// <summary>
        /// Only the score context's MatchResults is kept; the header argument is not read here.
        /// </summary>
        public void Configure(HeaderContext header, ScoreContext score)
        {
            _results = score.MatchResults;
        }
        
        /// <summary>
        /// Example: with CoinsGained 0, GoldGained 0, Kills 0 and CharacterXP 5, KillsMover is
        /// started. GoldGained is the value that selects CrystalMover, and UserXpMover starts here
        /// only when every earlier gain is zero.
        /// </summary>
        public void Start()
        {
            
            // Only one mover is started, in priority order. When every gain is zero, the
            // finish step is run directly.
            if (_results.CoinsGained > 0)
            {
                CoinMover.Start();
            }
            else if (_results.GoldGained > 0)
            {
                CrystalMover.Start();
            }
            else if (_results.MyStats.Kills > 0 || _results.MyStats.CharacterXP > 0)
            {
                KillsMover.Start();
            }
            else if (_results.MyStats.UserXP > 0)
            {
                UserXpMover.Start();
            }
            else
            {
                ((ISuccessor)FinishSuccsess).Start();
            }
        }

        public Property<Vector3> CoinPositionProperty
        {
            get
            {
                return _privateCoinPositionProperty;
            }
        }

        /// <summary>
        /// Wraps CoinPositionProperty, so a set goes through SetValue and reaches anything bound to
        /// the property. The crystal, user XP and kills pairs below follow the same pattern.
        /// </summary>
        public Vector3 CoinPosition
        {
            get
            {
                return CoinPositionProperty.GetValue();
            }
            set
            {
                CoinPositionProperty.SetValue(value);
            }
        }

        public Property<Vector3> CrystalPositionProperty
        {
            get
            {
                return _privateCrystalPositionProperty;
            }
        }

        public Vector3 CrystalPosition
        {
            get
            {
                return CrystalPositionProperty.GetValue();
            }
            set
            {
                CrystalPositionProperty.SetValue(value);
            }
        }

        public Property<Vector3> UserXpPositionProperty
        {
            get
            {
                return _privateUserXpPositionProperty;
            }
        }

        public Vector3 UserXpPosition
        {
            get
            {
                return UserXpPositionProperty.GetValue();
            }
            set
            {
                UserXpPositionProperty.SetValue(value);
            }
        }

        public Property<Vector3> KillsPositionProperty
        {
            get
            {
                return _privateKillsPositionProperty;
            }
        }

        public Vector3 KillsPosition
        {
            get
            {
                return KillsPositionProperty.GetValue();
            }
            set
            {
                KillsPositionProperty.SetValue(value);
            }
        }

        /// <summary>
        /// Each child is ticked in a fixed order every frame, started or not; each child's own
        /// Update decides what a tick does.
        /// </summary>
        public void Update()
        {
            CoinMover.Update();
            CrystalMover.Update();
            UserXpMover.Update();
            KillsMover.Update();

            UserXpProgressMover.Update();
            CharacterXpProgressMover.Update();
            UserLevelUpController.Update();
            CharacterSpecsController.Update();
        }

        /// <summary>
        /// Last step of a reward chain. Start is implemented explicitly, which is why Start in the
        /// manager casts to ISuccessor. It runs the callback given to SetData; calling SetData with
        /// no argument clears that callback, so Start then does nothing.
        /// </summary>
        public class FinishSuccessor : ISuccessor, IUpdatable
        {
            private Action _success;
            public void SetData(Action success = null)
            {
                _success = success;
            }

            void ISuccessor.Start()
            {
                if (_success != null)
                {
                    _success();
                }
            }

            public void Update()
            {
            }

            public ISuccessor Successor { get; set; }
        }
    }
}
