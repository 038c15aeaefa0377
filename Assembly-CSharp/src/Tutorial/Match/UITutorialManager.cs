/*
 * Holds TutorialContext, which sets the HUD tip text from localization keys and reveals the tip
 * half a second later through the execution fiber; UITutorialManager alongside it has an empty
 * constructor and Initialize. Every Show method except ShowMovementTip hides the tip first, so
 * each new text appears only after the delay.
 */
using Ninject;
using UI.Match.Hud;
using UnityClient.Common;

namespace Tutorial.Match
{
    public class UITutorialManager : IInitializable
    {
        public UITutorialManager()
        {
        }

        public void Initialize()
        {
        }
    }

    public class TutorialContext
    {
        private readonly HudContext _hud;
        private readonly ExecutionFiber _fiber;

        public TutorialContext(
            HudContext hud,
            ExecutionFiber fiber)
        {
            _hud = hud;
            _fiber = fiber;
        }

        private void InternalShowTip()
        {
            // Visibility is scheduled rather than set at once, so a hide issued within the 500 ms
            // can be overridden when this runs.
            _fiber.Schedule(() =>
            _hud.TipVisible = true, 500f);
        }

        private void InternalHideTip()
        {
            _hud.TipVisible = false;
        }

        public void ShowMovementTip()
        {
            _hud.TipText = Language.Get("TUTORIAL_TOUCH_AND_MOVE", "localization");
            InternalShowTip();
        }

        public void ShowCollectLootTip()
        {
            InternalHideTip();
            _hud.TipText = Language.Get("TUTORIAL_COLLECT_LOOT", "localization");
            InternalShowTip();
        }

        public void ShowCollectCoinTip()
        {
            InternalHideTip();
            _hud.TipText = Language.Get("TUTORIAL_COLLECT_COINS", "localization");
            InternalShowTip();
        }

        public void ShowCollectCrystalTip()
        {
            InternalHideTip();
            _hud.TipText = Language.Get("TUTORIAL_COLLECT_CRYSTAL", "localization");
            InternalShowTip();
        }

        public void ShowCollectExperiencePointTip()
        {
            InternalHideTip();
            _hud.TipText = Language.Get("TUTORIAL_COLLECT_XP", "localization");
            InternalShowTip();
        }

        public void ShowDestroyGatesTip()
        {
            InternalHideTip();
            _hud.TipText = Language.Get("TUTORIAL_DESTROY_TOTEM", "localization");
            // Unlike the other tips, this one also reveals the attack button, and does so
            // immediately rather than after the delay.
            _hud.AttackButtonVisible = true;
            InternalShowTip();
        }

        public void ShowKillEnemyTip()
        {
            InternalHideTip();
            _hud.TipText = Language.Get("TUTORIAL_KILL_ENEMY", "localization");
            InternalShowTip();
        }

        public void ShowTutorialCompleted()
        {
            InternalHideTip();
            _hud.TipText = Language.Get("TUTORIAL_CONGRATS", "localization");
            InternalShowTip();
        }
    }
}
