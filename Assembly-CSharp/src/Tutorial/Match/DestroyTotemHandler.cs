/*
 * Guides the totem-destruction step. Show hides the movement and attack controls, reveals the
 * totem's melee sight and points the tutorial tip at it; acting on that element calls
 * ShowAttackButton, which lets the totem take damage and points the tip at the attack button. Each
 * damage event advances the totem strike animation and, the first time only, swaps the pointer tip
 * for the destroy tip. Destroying the totem restores movement and shows the successor. Initialize
 * subscribes to the totem events and Dispose removes them.
 */
using Ninject;
using Tutorial.Menu;
using UI.Match.Hud;

namespace Tutorial.Match
{
    public class DestroyTotemHandler : TutorialHandler, IInitializable
    {
        private NGUIJoystick _joystick;
        private int strikeNr;
        private bool _destroyTipShowed;

        public void Configure(NGUIJoystick joystick)
        {
            _joystick = joystick;
        }

        [Inject]
        public HudContext Hud { get; set; }

        [Inject]
        public Totem Totem { get; set; }

        public void Initialize()
        {
            Totem.OnDestroyed += Door_OnDestroyed;
            Totem.OnHandleDamaged += Totem_OnHandleDamaged;
        }

        private void Totem_OnHandleDamaged(int damage)
        {
            // Counts every accepted hit starting at 1; the animation handler plays a damage clip
            // for 1 to 4 and the open clip at 5.
            strikeNr++;
            TutorialAnimationHandler.Instance.SetTotemStrikeNr(strikeNr);
            ShowDestroyTip();
        }

        private void Door_OnDestroyed()
        {
            Hud.ShowJoystik = true;
            _joystick.enabled = true;

            if (Successor != null)
                Successor.Show();
        }

        [Inject]
        public TutorialContext TutorialContext { get; set; }

        public override void Show()
        {
            Hud.ShowJoystik = false;
            _joystick.enabled = false;
            Hud.AttackButtonVisible = false;
            Hud.TipVisible = false;

            Totem.Billboard.MeleeSightVisible = true;
            Totem.Billboard.Visible = true;
            Totem.Billboard.ActivateMeleeSightForTip();

            TutorialTip.Instance.ActivateInteractableElement(
                Totem.Billboard.InteractableMeleeSight,
                GetTextByKey("MATCH_REMOTEHUD"),
                ShowAttackButton);
        }

        private void ShowAttackButton()
        {
            // Totem.HandleDamage drops hits until this is true, so strikes only count once this
            // tip has been acted on.
            Totem.IsDamaged = true;
            Hud.AttackButtonVisible = true;

            TutorialTip.Instance.ActivateInteractableElement(
                Hud.TutorialManager.InteractableAttackButton,
                GetTextByKey("MATCH_ATTACKBUTTON"),
                null);
        }

        private void ShowDestroyTip()
        {
            // Only the first hit switches tips; later hits just advance the animation.
            if (_destroyTipShowed)
                return;

            Hud.TipVisible = true;
            Totem.Billboard.DeactivateMeleeSightForTip();
            TutorialTip.Instance.DeactivateCurrentInteractableElement();
            TutorialTip.Instance.Visible = false;
            TutorialContext.ShowDestroyGatesTip();
            _destroyTipShowed = true;
        }

        public override void Dispose()
        {
            Totem.OnDestroyed -= Door_OnDestroyed;
            Totem.OnHandleDamaged -= Totem_OnHandleDamaged;
        }
    }
}
