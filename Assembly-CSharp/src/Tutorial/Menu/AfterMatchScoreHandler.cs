/*
 * Tutorial step that points the player at the armory button after a match, then waits for the
 * heroes screen to change visibility before moving on. Show records this step for phase 3, hooks
 * the heroes screen's visibility change, shows the tip on the armory button and animates that
 * button. HeroesOpened undoes those effects, unhooks itself and shows the successor, if there is
 * one.
 */
using Ninject;
using UnityClient;
using UnityEngine;

namespace Tutorial.Menu
{
    public class AfterMatchScoreHandler : TutorialHandler
    {
        private readonly string _levelUpDescription;
        private readonly string _openArmoryDescription;

        public AfterMatchScoreHandler(string levelUpDescription, string openArmoryDescription)
        {
            _levelUpDescription = levelUpDescription;
            _openArmoryDescription = openArmoryDescription;
        }

        [Inject]
        public QuaneRel.UI.Menu.Heroes.HeroesScreenContext HeroesScreen { get; set; }

        [Inject]
        public MenuContext Menu { get; set; }

        public override void Show()
        {
            base.Show();
            SaveCurrentHandlerToPhase3();

            // Any visibility change notification triggers HeroesOpened, because the new value is
            // not checked.
            HeroesScreen.VisibleProperty.OnChange += HeroesOpened;

            TutorialTip.Instance.SetSize(730f, 170f);
            TutorialTip.Instance.ActivateInteractableElement(Menu.InteractableArmoryButton, 0.5f, 0.5f, _openArmoryDescription);

            Menu.HeroesButtonAnimator.SetBool("execute", true);
            Menu.HeroesButtonVfxEnabled = true;
            Menu.TouchEnabled = true;
        }

        private void HeroesOpened()
        {
            Tutorial.TutorialDataHandler.Instance.FuseRegisterTutorialStep((int)PhaseChain.ChainStep.OpenHeroes);

            Menu.HeroesButtonAnimator.SetBool("execute", false);
            Menu.HeroesButtonVfxEnabled = false;

            TutorialTip.Instance.ResetSize();
            Menu.InteractableArmoryButton.Hide();

            // Unhooking before the successor is shown keeps later visibility changes from
            // replaying this step.
            HeroesScreen.VisibleProperty.OnChange -= HeroesOpened;

            if (Successor != null)
            {
                Successor.Show();
            }
        }

        /// <summary>
        /// Repeats the unhook so that a step dropped before the screen changes does not keep its
        /// handler attached.
        /// </summary>
        public override void Dispose()
        {
            HeroesScreen.VisibleProperty.OnChange -= HeroesOpened;
        }
    }
}
