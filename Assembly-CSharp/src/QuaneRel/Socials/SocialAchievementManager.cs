/*
 * Turns match results, in-match events, talent changes and chest openings into achievement unlocks
 * or progress steps through the social manager. Configure attaches match-level handlers: game
 * start and finish from the network game service, many handlers on OnMatchResults that read
 * MainEntryPoint.Instance.LastMatchResults, and Rx subscriptions for talents and chests kept in
 * _disposables. On each game start GameConfigure attaches per-game handlers for PTK round state,
 * flag events and the local hero's kill stream, and GameFinished detaches them again. Every
 * achievement method first asks AchievementLockStatus and does nothing when it is true; one-time
 * achievements call UnlockAchievement, counted ones call UpdateProgress once per qualifying event.
 */
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Events.Game;
using System.Collections.Generic;
using System.Linq;
using UI.Match.Hud.Handlers;
using UniRx;
using UnityClient;
using UnityClient.GameMatch.FlagSystem;
using UnityClient.GameMatch;
using QuaneRel.Talents;
using QuaneRel.Chests;

namespace QuaneRel.Socials {
    public class SocialAchievementManager : ISocialAchievementManager, System.IDisposable {
        /// <summary>
        /// Lowercase name fragments matched with Contains against lowercased class names from
        /// static data, so any class whose name includes the fragment matches, and the first such
        /// class in the dictionary's value order is the one used.
        /// </summary>
        private const string ARCHER_NAME = "archer";
        private const string FIRE_MAGE_NAME = "mage";
        private const string ROGUE_NAME = "rogue";
        private const string MONK_NAME = "monk";
        private const string PRIEST_NAME = "priest";
        private const string HUNTER_NAME = "hunter";
        private const string PALADIN_NAME = "paladin";
        private const string WARRIOR_NAME = "warrior";

        /// <summary>
        /// Subscriptions that live from Configure until Dispose: talent received, talent upgraded
        /// and chest opened.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Per-match subscriptions, emptied in GameFinished; UniRx's Clear disposes the contents
        /// but keeps the container usable, so the next GameConfigure can add to it again.
        /// </summary>
        private readonly CompositeDisposable _battleDisposables = new CompositeDisposable();

        private readonly INetworkManager _networkManager;
        private readonly ISocialManager _socialManager;

        private readonly ProtectTheKingHandler _protectTheKingHandler;
        private readonly global::MatchContext _matchContext;
        private readonly FlagManager _flagManager;
        private readonly MatchManager _matchManager;
        private readonly TalentService _talentService;
        private readonly QuaneRel.Chests.ChestManager _chestManager;

        /// <summary>
        /// Only stores the dependencies; nothing is subscribed until Configure is called.
        /// </summary>
        public SocialAchievementManager(INetworkManager networkManager, ISocialManager socialManager, ProtectTheKingHandler protectTheKingHandler, global::MatchContext matchContext, FlagManager flagManager, MatchManager matchManager, TalentService talentService, QuaneRel.Chests.ChestManager chestManager) {
            _networkManager = networkManager;
            _socialManager = socialManager;
            _protectTheKingHandler = protectTheKingHandler;
            _matchContext = matchContext;
            _flagManager = flagManager;
            _matchManager = matchManager;
            _talentService = talentService;
            _chestManager = chestManager;

        }


        /// <summary>
        /// Each += adds another handler, so calling this twice would run every check twice per
        /// event and advance counted achievements two steps at a time.
        /// </summary>
        public void Configure() {
            _networkManager.Client.GameService.OnGameStarted += GameConfigure;
            _networkManager.Client.GameService.OnMatchFinished += GameFinished;

            // All OnMatchResults handlers read the same LastMatchResults and are independent, so
            // their order does not matter.
            _matchContext.OnMatchResults += FirstBattle;
            _matchContext.OnMatchResults += WinArcher;
            _matchContext.OnMatchResults += WinMage;
            _matchContext.OnMatchResults += WinRogue;
            _matchContext.OnMatchResults += WinMonk;
            _matchContext.OnMatchResults += WinPriest;
            _matchContext.OnMatchResults += WinHunter;
            _matchContext.OnMatchResults += WinPaladin;
            _matchContext.OnMatchResults += WinWarrior;

            _matchContext.OnMatchResults += PlayMapFallenMountain;
            _matchContext.OnMatchResults += PlayMapAscendedTemple;
            _matchContext.OnMatchResults += PlayMapForlornPeak;
            _matchContext.OnMatchResults += PlayMapSummonersDesert;

            // Both talent streams re-evaluate all eight classes, whichever talent changed.
            _talentService.NewTalentsReceived.Subscribe(OnNewTalentsRecieved).AddTo(_disposables);
            _talentService.TalentUpgraded.Subscribe(OnTalentUpgraded).AddTo(_disposables);

            _chestManager.ChestOpened.Subscribe(OnOpenChest).AddTo(_disposables);

            // These run on the same results as the per-class wins, so one won match can both
            // unlock a class win and advance each open win counter.
            _matchContext.OnMatchResults += Win10Games;
            _matchContext.OnMatchResults += Win100Games;
            _matchContext.OnMatchResults += Win500Games;
            _matchContext.OnMatchResults += Win1000Games;

          
        }
        
        /// <summary>
        /// Runs on game start, when CurrentGame and the local hero must already exist; the kill
        /// subscription goes into _battleDisposables so it ends with the match.
        /// </summary>
        private void GameConfigure() {
            _networkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged += CurrentGameOnOnTeamPtkRoundStateChanged;
            _networkManager.Client.GameService.CurrentGame.OnFlagEvent += OnFlagCapture;

            _matchManager.LocalMediator.Hero.AttackHandler.KillSomeone.Subscribe(KillSomeone).AddTo(_battleDisposables);
        }

        /// <summary>
        /// Must see the same CurrentGame that GameConfigure attached to, or the per-game handlers
        /// would not be removed from it.
        /// </summary>
        private void GameFinished() {
            _networkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged -= CurrentGameOnOnTeamPtkRoundStateChanged;
            _networkManager.Client.GameService.CurrentGame.OnFlagEvent -= OnFlagCapture;

            _battleDisposables.Clear();
        }


        //First battle
        public void FirstBattle() {

            // Unlocks only after a match whose mode is Team; results from other modes leave it
            // locked.
            if (_socialManager.AchievementLockStatus(EAchievement.FIRST_BATTLE) == false) {

                if (MainEntryPoint.Instance.LastMatchResults.GameMode == InGame.GameMode.Team) {
                    _socialManager.UnlockAchievement(EAchievement.FIRST_BATTLE);
                }
            }
        }
        
        //Survive whole round
        public void SurviveWholeRound() {

            // Unlocks when the local player's stats in the last results show zero deaths.
            if (_socialManager.AchievementLockStatus(EAchievement.SURVIVE_WHOLE_ROUND) == false) {
                if (MainEntryPoint.Instance.LastMatchResults.MyStats.Deaths == 0) {
                    _socialManager.UnlockAchievement(EAchievement.SURVIVE_WHOLE_ROUND);
                }
            }

        }

        //Kill 100 enemies
        private void KillSomeone(QuaneRelRoomActor.KilledSomeoneEventArgs args) {
            // The event arguments are not used; each kill by the local hero counts as one step.
            KillHundredEnemies();
        }


        public void KillHundredEnemies() {

            if (_socialManager.AchievementLockStatus(EAchievement.KILL_100_ENEMIES) == true) {
                return;
            }
            // UpdateProgress takes no amount here, so one call is one step toward the target kept
            // by the social manager.
            _socialManager.UpdateProgress(EAchievement.KILL_100_ENEMIES);
        }
        

        //Open Chest
        public void OnOpenChest() {
            // A single chest opening is enough to unlock this one outright.
            if (_socialManager.AchievementLockStatus(EAchievement.OPEN_1_CHEST) == true) {
                return;
            }
            _socialManager.UnlockAchievement(EAchievement.OPEN_1_CHEST);
        }

        //Open 100 Chests
        public void Open100Chests() {

            if (_socialManager.AchievementLockStatus(EAchievement.OPEN_100_CHESTS) == true) {
                return;
            }
            // Advances by one step per opened chest, like the 500 and 1000 variants.
            _socialManager.UpdateProgress(EAchievement.OPEN_100_CHESTS);
        }

        //Open 500 Chests
        public void Open500Chests() {

            if (_socialManager.AchievementLockStatus(EAchievement.OPEN_500_CHESTS) == true) {
                return;
            }
            _socialManager.UpdateProgress(EAchievement.OPEN_500_CHESTS);
        }

        //Open 1000 Chests
        public void Open1000Chests() {

            if (_socialManager.AchievementLockStatus(EAchievement.OPEN_1000_CHESTS) == true) {
                return;
            }
            _socialManager.UpdateProgress(EAchievement.OPEN_1000_CHESTS);
        }

        /// <summary>
        /// One chest opening feeds all four chest achievements; each is checked on its own, so a
        /// completed one returns early while the larger counters keep advancing.
        /// </summary>
        private void OnOpenChest(UserChest chest) {
            OnOpenChest();
            Open100Chests();
            Open500Chests();
            Open1000Chests();
        }

        //Unlock all Archer talents
        public void AllTalentsArcher() {
            AllTalentsHero(ARCHER_NAME, EAchievement.ALL_TALENTS_ARCHER);
        }


        //Unlock all Mage talents
        public void AllTalentsMage() {
            AllTalentsHero(FIRE_MAGE_NAME, EAchievement.ALL_TALENTS_MAGE);
        }


        //Unlock all Rogue talents
        public void AllTalentsRogue() {
            AllTalentsHero(ROGUE_NAME, EAchievement.ALL_TALENTS_ROGUE);
        }


        //Unlock all Monk talents
        public void AllTalentsMonk() {
            AllTalentsHero(MONK_NAME, EAchievement.ALL_TALENTS_MONK);
        }


        //Unlock all Priest talents
        public void AllTalentsPriest() {
            AllTalentsHero(PRIEST_NAME, EAchievement.ALL_TALENTS_PRIEST);
        }


        //Unlock all Hunter talents
        public void AllTalentsHunter() {
            AllTalentsHero(HUNTER_NAME, EAchievement.ALL_TALENTS_HUNTER);
        }


        //Unlock all Paladin talents
        public void AllTalentsPaladin() {
            AllTalentsHero(PALADIN_NAME, EAchievement.ALL_TALENTS_PALADIN);
        }


        //Unlock all Warrior talents
        public void AllTalentsWarrior() {
            AllTalentsHero(WARRIOR_NAME, EAchievement.ALL_TALENTS_WARRIOR);
        }

        /// <summary>
        /// The received list is ignored; every class is re-checked against the full list from
        /// GetAllUserTalents.
        /// </summary>
        private void OnNewTalentsRecieved(List<UserAbility> talents) {
            AllTalentsArcher();
            AllTalentsMage();
            AllTalentsRogue();
            AllTalentsMonk();
            AllTalentsPriest();
            AllTalentsHunter();
            AllTalentsPaladin();
            AllTalentsWarrior();
        }

        /// <summary>
        /// Looks up the class by name fragment, loads every talent for that class id, and unlocks
        /// when each of those talents has a user talent with the same AbilityId. Example: class
        /// talents 1, 2, 3 and user talents 1, 3 give no match for 2, so the flag turns false and
        /// nothing unlocks. If the class has no talents the loop never runs and the achievement
        /// unlocks.
        /// </summary>
        private void AllTalentsHero(string heroName, EAchievement achievement) {

            if (_socialManager.AchievementLockStatus(achievement) == true) {
                return;
            }

            // First throws InvalidOperationException when no class name contains the fragment.
            List<Ability> allTalents = _talentService.GetAllTalentsForClass(_networkManager.Client.StaticData.Classes.Values.First(p => p.Name.ToLower().Contains(heroName)).Id).Values.ToList();
            List<UserAbility> userTalents = _talentService.GetAllUserTalents();

            bool unlockAchievement = true;
            allTalents.ForEach(talent => {
                bool talentUnlocked = false;
                // Only presence matters; the inner scan continues after a match, and duplicate
                // user talents change nothing.
                userTalents.ForEach(userTalent => {
                    if (userTalent.AbilityId == talent.Id) {
                        talentUnlocked = true;
                    }
                });

                if (talentUnlocked == false) {
                    unlockAchievement = false;
                }
            });

            if (unlockAchievement == true) {
                _socialManager.UnlockAchievement(achievement);
            }
        }

        //Perfect Archer 
        public void PerfectArcher() {
            PerfectHero(ARCHER_NAME, EAchievement.PERFECT_ARCHER);
        }

        //Perfect Fire Mage 
        public void PerfectMage() {
            PerfectHero(FIRE_MAGE_NAME, EAchievement.PERFECT_MAGE);
        }

        //Perfect Rogue
        public void PerfectRogue() {
            PerfectHero(ROGUE_NAME, EAchievement.PERFECT_ROGUE);
        }

        //Perfect Monk
        public void PerfectMonk() {
            PerfectHero(MONK_NAME, EAchievement.PERFECT_MONK);
        }

        //Perfect Priest
        public void PerfectPriest() {
            PerfectHero(PRIEST_NAME, EAchievement.PERFECT_PRIEST);
        }

        //Perfect Hunter
        public void PerfectHunter() {
            PerfectHero(HUNTER_NAME, EAchievement.PERFECT_HUNTER);
        }

        //Perfect Paladin
        public void PerfectPaladin() {
            PerfectHero(PALADIN_NAME, EAchievement.PERFECT_PALADIN);
        }

        //Perfect Warrior
        public void PerfectWarrior() {
            PerfectHero(WARRIOR_NAME, EAchievement.PERFECT_WARRIOR);
        }

        private void OnTalentUpgraded(UserAbility talent) {
            PerfectArcher();
            PerfectMage();
            PerfectRogue();
            PerfectMonk();
            PerfectPriest();
            PerfectHunter();
            PerfectPaladin();
            PerfectWarrior();
        }

        /// <summary>
        /// Same lookup as AllTalentsHero, but each class talent must be owned at the highest
        /// upgrade level defined for its rarity. Example: if that rarity's Levels keys are 1, 2, 3,
        /// a user talent at level 2 leaves the flag false and blocks the unlock.
        /// </summary>
        private void PerfectHero(string heroName, EAchievement achievement) {
            if (_socialManager.AchievementLockStatus(achievement) == true) {
                return;
            }

            List<Ability> allTalents = _talentService.GetAllTalentsForClass(_networkManager.Client.StaticData.Classes.Values.First(p => p.Name.ToLower().Contains(heroName)).Id).Values.ToList();
            List<UserAbility> userTalents = _talentService.GetAllUserTalents();

            bool unlockAchievement = true;
            allTalents.ForEach(talent => {
                bool talentUpdadedToMax = false;
                userTalents.ForEach(userTalent => {
                    // The level must equal the largest Levels key exactly; indexing
                    // AbilityRarities throws KeyNotFoundException for a missing rarity id, and Max
                    // throws on an empty key set.
                    if (userTalent.AbilityId == talent.Id && userTalent.UpgradeLevel == _networkManager.Client.StaticData.AbilityRarities[talent.Rarity.Id].Levels.Keys.Max()) {
                        talentUpdadedToMax = true;
                    }
                });

                if (talentUpdadedToMax == false) {
                    unlockAchievement = false;
                }
            });

            if (unlockAchievement == true) {
                _socialManager.UnlockAchievement(achievement);
            }
        }

        #region MAPS


        //PlayMapFallenMountain
        public void PlayMapFallenMountain() {

            // Map achievements count matches played on the map, with no check on winning.
            if (_socialManager.AchievementLockStatus(EAchievement.PLAY_MAP_FALLEN_MOUNTAIN) == true) {
                return;
            }

            // Lowercased substring match, so any map name containing this fragment counts as this
            // map.
            if (MainEntryPoint.Instance.LastMatchResults.MapName.ToLower().Contains("fallen_mountain")) {                
                _socialManager.UpdateProgress(EAchievement.PLAY_MAP_FALLEN_MOUNTAIN);
            }
        }

        //PlayMapAscendedTemple
        public void PlayMapAscendedTemple() {

            if (_socialManager.AchievementLockStatus(EAchievement.PLAY_MAP_ASCENDED_TEMPLE) == true) {
                return;
            }

            if (MainEntryPoint.Instance.LastMatchResults.MapName.ToLower().Contains("ascended_temple")) {
                _socialManager.UpdateProgress(EAchievement.PLAY_MAP_ASCENDED_TEMPLE);
            }

        }


        //PlayMapForlornPeak
        public void PlayMapForlornPeak() {

            if (_socialManager.AchievementLockStatus(EAchievement.PLAY_MAP_FORLORN_PEAK) == true) {
                return;
            }

            if (MainEntryPoint.Instance.LastMatchResults.MapName.ToLower().Contains("forlorn_peak")) {
                _socialManager.UpdateProgress(EAchievement.PLAY_MAP_FORLORN_PEAK);
            }
        }


        //PlayMapSummonersDesert
        public void PlayMapSummonersDesert() {

            if (_socialManager.AchievementLockStatus(EAchievement.PLAY_MAP_SUMMONERS_DESERT) == true) {
                return;
            }

            if (MainEntryPoint.Instance.LastMatchResults.MapName.ToLower().Contains("summoners_desert")) {
                _socialManager.UpdateProgress(EAchievement.PLAY_MAP_SUMMONERS_DESERT);
            }
        }


        #endregion
        //Kill King
        private void CurrentGameOnOnTeamPtkRoundStateChanged(QuaneRelGame sender, TeamPTKEvent args) {
            // A null killer list means no king died this round.
            if (args.RoundResults.KingKillersPtk == null) {
                return;
            }

            // Each killer entry belonging to the local hero calls KillKing; after the first
            // unlock, later calls return at the lock check.
            for (int i = 0; i < args.RoundResults.KingKillersPtk.Length; ++i) {

                if (_matchManager.GetHeroByActorId(args.RoundResults.KingKillersPtk[i].ActorNr).IsLocal) {
                    KillKing();
                }
            }
        }

        public void KillKing() {

            if (_socialManager.AchievementLockStatus(EAchievement.KILL_KING) == false) {
                _socialManager.UnlockAchievement(EAchievement.KILL_KING);

            }

        }

        //CaptureTheFlag

        private void OnFlagCapture(FlagEvent flag) {
            // Only PickedUp events count; every other flag event type returns here.
            if (flag.TypeCasted != FlagEvent.FlagEventType.PickedUp) {
                return;
            }

            // The flag event's actor number is mapped to a hero to decide whether the local player
            // picked up the flag.
            bool isLocal = _matchManager.GetHeroByActorId(flag.ActorNr).IsLocal;

            if (isLocal) {
                CaptureTheFlag();

            }


        }

        public void CaptureTheFlag() {

            // One qualifying pickup unlocks it; later pickups do nothing.
            if (_socialManager.AchievementLockStatus(EAchievement.CAPTURE_THE_FLAG) == false) {
                _socialManager.UnlockAchievement(EAchievement.CAPTURE_THE_FLAG);

            }
        }

        //Wins
        public void WinArcher() {
            // Each win method runs on every match result, and ClassWin filters by the class
            // actually played.
            ClassWin(ARCHER_NAME, EAchievement.WIN_ARCHER);
        }
        public void WinMage() {
            ClassWin(FIRE_MAGE_NAME, EAchievement.WIN_MAGE);
        }
        public void WinRogue() {
            ClassWin(ROGUE_NAME, EAchievement.WIN_ROGUE);
        }
        public void WinMonk() {
            ClassWin(MONK_NAME, EAchievement.WIN_MONK);

        }
        public void WinPriest() {
            ClassWin(PRIEST_NAME, EAchievement.WIN_PRIEST);

        }
        public void WinHunter() {
            ClassWin(HUNTER_NAME, EAchievement.WIN_HUNTER);

        }
        public void WinPaladin() {
            ClassWin(PALADIN_NAME, EAchievement.WIN_PALADIN);

        }
        public void WinWarrior() {
            ClassWin(WARRIOR_NAME, EAchievement.WIN_WARRIOR);

        }


        /// <summary>
        /// Finds the static class whose Id equals the ClassId the local player played, and checks
        /// that its lowercased name contains the fragment; then the match must be won, meaning
        /// WinnerTeam equals the player's team. Example: playing a class whose name contains
        /// "archer" and winning unlocks WIN_ARCHER, while the other class checks fail on the name
        /// test, unless their fragment also occurs in that name.
        /// </summary>
        private void ClassWin(string heroName, EAchievement type) {

            if (_socialManager.AchievementLockStatus(type) == true) {
                return;
            }

            // First throws InvalidOperationException if no static class has the played ClassId.
            if (_networkManager.Client.StaticData.Classes.Values.First(p => p.Id == MainEntryPoint.Instance.LastMatchResults.MyStats.ClassId).Name.ToLower().Contains(heroName)) {
                if (MainEntryPoint.Instance.LastMatchResults.WinnerTeam == MainEntryPoint.Instance.LastMatchResults.MyStats.Team) {
                    _socialManager.UnlockAchievement(type);

                }
            }
        }

        //WIN 10 GAMES
        public void Win10Games() {

            // Each won match adds one step; the four win counters are independent, so a single win
            // advances every one that is still open.
            if (_socialManager.AchievementLockStatus(EAchievement.WIN_10_GAMES) == true) {
                return;
            }

            if (MainEntryPoint.Instance.LastMatchResults.WinnerTeam == MainEntryPoint.Instance.LastMatchResults.MyStats.Team) {
                _socialManager.UpdateProgress(EAchievement.WIN_10_GAMES);
            }
        }

        //WIN 100 GAMES
        public void Win100Games() {

            if (_socialManager.AchievementLockStatus(EAchievement.WIN_100_GAMES) == true) {
                return;
            }

            if (MainEntryPoint.Instance.LastMatchResults.WinnerTeam == MainEntryPoint.Instance.LastMatchResults.MyStats.Team) {
                _socialManager.UpdateProgress(EAchievement.WIN_100_GAMES);
            }
        }

        //WIN 500 GAMES
        public void Win500Games() {

            if (_socialManager.AchievementLockStatus(EAchievement.WIN_500_GAMES) == true) {
                return;
            }

            if (MainEntryPoint.Instance.LastMatchResults.WinnerTeam == MainEntryPoint.Instance.LastMatchResults.MyStats.Team) {
                _socialManager.UpdateProgress(EAchievement.WIN_500_GAMES);
            }
        }

        //WIN 1000 GAMES
        public void Win1000Games() {

            if (_socialManager.AchievementLockStatus(EAchievement.WIN_1000_GAMES) == true) {
                return;
            }

            if (MainEntryPoint.Instance.LastMatchResults.WinnerTeam == MainEntryPoint.Instance.LastMatchResults.MyStats.Team) {
                _socialManager.UpdateProgress(EAchievement.WIN_1000_GAMES);
            }
        }


        /// <summary>
        /// Clears the long-lived subscriptions and removes every handler Configure added; any
        /// handler added there also needs its matching -= here, or it keeps running after disposal.
        /// </summary>
        public void Dispose() {
            _disposables.Clear();
            // Removing these stops later games from reaching GameConfigure and GameFinished.
            _networkManager.Client.GameService.OnGameStarted -= GameConfigure;
            _networkManager.Client.GameService.OnMatchFinished -= GameFinished;

            _matchContext.OnMatchResults -= FirstBattle;
            _matchContext.OnMatchResults -= WinArcher;
            _matchContext.OnMatchResults -= WinMage;
            _matchContext.OnMatchResults -= WinRogue;
            _matchContext.OnMatchResults -= WinMonk;
            _matchContext.OnMatchResults -= WinPriest;
            _matchContext.OnMatchResults -= WinHunter;
            _matchContext.OnMatchResults -= WinPaladin;
            _matchContext.OnMatchResults -= WinWarrior;

            _matchContext.OnMatchResults -= PlayMapFallenMountain;
            _matchContext.OnMatchResults -= PlayMapAscendedTemple;
            _matchContext.OnMatchResults -= PlayMapForlornPeak;
            _matchContext.OnMatchResults -= PlayMapSummonersDesert;                

            _matchContext.OnMatchResults -= Win10Games;
            _matchContext.OnMatchResults -= Win100Games;
            _matchContext.OnMatchResults -= Win500Games;
            _matchContext.OnMatchResults -= Win1000Games;

        }
    }
}
