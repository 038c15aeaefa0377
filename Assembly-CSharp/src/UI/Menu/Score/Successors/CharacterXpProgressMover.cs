/*
 * Animates character-class XP gain on the score screen by supplying class balance data to the
 * XpProgressMover base. SetData reads the selected character from the network client, derives the
 * starting level and the gained XP, seeds the level context and hands off to the base. The
 * overrides answer the base's XP-to-next-level queries and refresh the header's level and
 * percentage progress for a given XP.
 */
using UnityClient;

namespace UI.Menu.Score.Successors
{
    public class CharacterXpProgressMover : XpProgressMover
    {
        private readonly INetworkManager _networkManager;
        private QuaneRel.Common.GameBalance.CharacterClassBalance _characterClassBalance;
        private QuaneRel.Common.GameBalance.CharacterBalance _characterBalance;
        private CharacterClassLevelContext _characterLevelContext;
        private int _oldLevel;
        private int _newLevel;

        public CharacterXpProgressMover(INetworkManager networkManager) : base(networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// The gainXp argument is replaced by a value derived from the character's stored XP, so
        /// callers' gain figures do not affect the animation.
        /// </summary>
        public void SetData(CharacterClassLevelContext characterLevelContext, int initialXp, int gainXp, float time)
        {
            _characterBalance = _networkManager.Client.StaticData.GameBalance.SharedCharacter;
            _characterClassBalance =
                _networkManager.Client.StaticData.GameBalance.Player.Class(
                    _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class);
            _characterLevelContext = characterLevelContext;
            // The old level comes from the initial XP, while the new level is read from the
            // character's stored level.
            _oldLevel = _characterClassBalance.GetCurrentLevelByXP(initialXp);
            _newLevel = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Level;

            var newXp = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP;
            // For example, initialXp 1200 and stored XP 1500 give a gain of 300.
            gainXp = newXp - initialXp;

            // Seeds the header at the pre-gain level, so UpdateLevelInHeader's comparison sees a
            // change once the XP crosses into the next level.
            _characterLevelContext.ClassLevel = _oldLevel;

            SetData(initialXp, gainXp, time);
            SimpleLogger.Logger.Log();
        }

        public override int OldLevel { get { return _oldLevel; } }
        public override int NewLevel { get { return _newLevel; } }

        protected override int GetXPToNextLevelByCurrentXp(int currentXp)
        {
            return _characterClassBalance.GetXPDeltaToNextLevelByCurrentXp(currentXp);
        }

        protected override void UpdateLevelInHeader(int xp)
        {
            var currentClassLevel = _characterClassBalance.GetCurrentLevelByXP(xp);
            int minXp, maxXp;
            _characterClassBalance.GetXPForLevel(currentClassLevel, out minXp, out maxXp);
            
            // Scales XP within the level's bounds to 0–100. For example, minXp 100 and maxXp 300
            // give a range of 0.5, so xp 150 yields a progress of 25.
            float range = 100f / (maxXp - minXp);
            // The comparison must run before ClassLevel is overwritten below, or a level change
            // would never be detected.
            if (_characterLevelContext.ClassLevel != currentClassLevel)
            {
                _gainNewLevel.OnCompleted();
            }
            _characterLevelContext.ClassLevel = currentClassLevel;
            _characterLevelContext.ProgressLevel = (xp - minXp)*range;
            
            SimpleLogger.Logger.Log("Level = " + _characterLevelContext.ClassLevel +
                                    ", LevelProgress = " + _characterLevelContext.ProgressLevel + ", minXp = " + minXp + ", maxXp = " + maxXp, false);
        }
    }
}
