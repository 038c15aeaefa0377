/*
 * Runs the phase-2 tutorial in the ability library in three steps: equip WildStrike (1), boost it
 * (2), then press Fight (3). Show reads the saved Phase2Step, and each Show method either shows
 * its own step or passes on to the next, so a saved step skips the earlier tips. Equip and boost
 * events raise _step by one and move on, and each step shown is written back to Phase2Step.
 * Dispose removes the equip, boost and fight handlers.
 */
using System.Linq;
using Abilities.Menu;
using QuaneRel.UI;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;
using UnityClient.UI;
using UniRx;
using UnityEngine;

namespace Tutorial.Menu
{
    public class AbilityLibraryTutorialHandlerPhase2 : TutorialHandler
    {
        private readonly AbilityLibrary _abilityLibrary;

        private int _step;
        private int _wildStrikeCellIndex;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AbilityLibraryTutorialHandlerPhase2(AbilityLibrary abilityLibrary)
        {
            _abilityLibrary = abilityLibrary;
        }

        [Inject]
        public IWindowsHandler WindowsHandler { get; set; }

        [Inject]
        public IWindowsHandlerContext WindowsHandlerContext { get; set; }

        [Inject]
        public ExecutionFiber Fiber { get; set; }

        public override void Show()
        {
            base.Show();

            SaveCurrentHandlerToPhase2();

            // The saved step picks the starting tip: 2 falls through ShowAvailableAbilityCell to
            // the boost tip, 3 to the fight tip, and any other value besides 1 shows no tip.
            _step = TutorialDataHandler.Phase2Step;
            ((WindowsHandlerContext)WindowsHandlerContext).BackButtonVisible = false;

            TutorialTip.Instance.DeactivateCurrentInteractableElement();
            TutorialTip.Instance.Visible = false;

            Debug.LogError("_step = "+ _step);

            ShowAvailableAbilityCell();
        }

        private void ShowAvailableAbilityCell()
        {
            if (_step == 1)
            {
                TutorialDataHandler.Phase2Step = _step;

                _abilityLibrary.OnAbilityEquipped += OnAbilityEquipped;
                // First throws an InvalidOperationException when no cell has the ability name
                // WildStrike.
                var cell = _abilityLibrary.Cells.Items.First(a => a.AbilitySettings.DbEntity.Name.Equals("WildStrike"));
                
                cell.Animator.SetBool("execute", true);
                cell.VfxEnabled = true;

                // Slot 0 and the WildStrike cell animate together, pointing at where the ability
                // should go.
                _abilityLibrary.Slots.GetItem(0).Animator.SetBool("execute", true);
                cell.Blur = true;
                // The index is kept so OnFirtsAbilityCellSelected can reach the same cell again
                // through Cells.GetItem.
                _wildStrikeCellIndex = cell.Index;
                cell.OnSelect += OnFirtsAbilityCellSelected;

                TutorialTip.Instance.SetSize(497, 194);
                TutorialTip.Instance.ActivateInteractableElement(_abilityLibrary.Cells.GetItem(cell.Index).TipInteractable, 0.5f, 0.57f, GetTextByKey("EQUIP_ABILITY"));
            }
            else
            {
                ShowBoostAbility();
            }
        }

        /// <summary>
        /// The arguments are ignored; an equip event moves _step from 1 to 2 and shows the boost
        /// tip.
        /// </summary>
        private void OnAbilityEquipped(int abilityId, bool equipped)
        {
            Tutorial.TutorialDataHandler.Instance.FuseRegisterTutorialStep(4);
            _step++;
            
            ShowBoostAbility();
        }

        /// <summary>
        /// Highlights on the slot and the cell are turned off and the handler is removed, so it
        /// runs once, before the cell is selected.
        /// </summary>
        private void OnFirtsAbilityCellSelected()
        {
            TutorialTip.Instance.DeactivateCurrentInteractableElement();

            _abilityLibrary.Slots.GetItem(0).Animator.SetBool("execute", false);
            _abilityLibrary.Cells.GetItem(_wildStrikeCellIndex).Animator.SetBool("execute", false);
            _abilityLibrary.Cells.GetItem(_wildStrikeCellIndex).VfxEnabled = false;
            _abilityLibrary.Cells.GetItem(_wildStrikeCellIndex).Blur = false;
            _abilityLibrary.Cells.GetItem(_wildStrikeCellIndex).OnSelect -= OnFirtsAbilityCellSelected;
            _abilityLibrary.Cells.GetItem(_wildStrikeCellIndex).Select();
        }

        private void ShowBoostAbility()
        {
            if (_step == 2)
            {
                TutorialDataHandler.Phase2Step = _step;

                // The boost control is made visible before its animation and effect are turned on.
                _abilityLibrary.InfoPanel.AbilityInfo.BoostVisible = true;
                _abilityLibrary.TutorialManager.BoostButtonAnimator.SetBool("execute", true);
                _abilityLibrary.TutorialManager.BoostVfxEnabled = true;
                _abilityLibrary.InfoPanel.AbilityInfo.OnBoosted += OnBoosted;

                TutorialTip.Instance.SetSize(542, 213);
                TutorialTip.Instance.ActivateInteractableElement(_abilityLibrary.TutorialManager.InteractableBoost, 0.23f, 0.65f, GetTextByKey("ABILITY_BOOST"));
            }
            else
            {
                ShowFightButton();
            }
        }

        /// <summary>
        /// The boost argument is ignored; the event moves _step from 2 to 3, turns the boost
        /// highlight off and shows the fight tip.
        /// </summary>
        private void OnBoosted(bool boosted)
        {
            _abilityLibrary.TutorialManager.BoostButtonAnimator.SetBool("execute", false);
            _abilityLibrary.TutorialManager.BoostVfxEnabled = false;
            
            _step++;
            
            Tutorial.TutorialDataHandler.Instance.FuseRegisterTutorialStep(5);
            ShowFightButton();
        }

        [Inject]
        public StartMatchHandler StartMatchHandler { get; set; }

        /// <summary>
        /// Only step 3 shows anything; for any other value this method ends the chain with no tip.
        /// </summary>
        private void ShowFightButton()
        {
            if (_step == 3)
            {
                StartMatchHandler.OnFight += StartMatchHandler_OnFight;
                _abilityLibrary.TutorialManager.FightVfxEnabled = true;
                TutorialDataHandler.Phase2Step = _step;

                TutorialTip.Instance.SetSize(494, 194);
                TutorialTip.Instance.ActivateInteractableElement(_abilityLibrary.TutorialManager.InteractableFightButton, 0.7f, 0.35f, GetTextByKey("GO_FIGHT"));
                _abilityLibrary.TutorialManager.FightButtonAnimator.SetBool("execute", true);
            }
        }

        /// <summary>
        /// On Fight the current map is reloaded from PlayerPrefs, the tip and fight highlights are
        /// hidden, and tutorial step 6 is registered; Phase2Step is not changed here.
        /// </summary>
        private void StartMatchHandler_OnFight()
        {
            MapManager.Instance.ReloadCurrentFromPlayerPrefs();
            
            TutorialTip.Instance.DeactivateCurrentInteractableElement();
            TutorialTip.Instance.Visible = false;
            _abilityLibrary.TutorialManager.FightButtonAnimator.SetBool("execute", false);
            _abilityLibrary.TutorialManager.FightVfxEnabled = false;
            Tutorial.TutorialDataHandler.Instance.FuseRegisterTutorialStep(6);
        }

        private void nextResult()
        {
            _abilityLibrary.TutorialManager.FightGrayscale = false;
        }

        /// <summary>
        /// Removes the event handlers added by this class and disposes _disposables.
        /// </summary>
        public override void Dispose()
        {
            _abilityLibrary.OnAbilityEquipped -= OnAbilityEquipped;
            _abilityLibrary.InfoPanel.AbilityInfo.OnBoosted -= OnBoosted;
            StartMatchHandler.OnFight -= StartMatchHandler_OnFight;
            _disposables.Dispose();
        }
    }
}
