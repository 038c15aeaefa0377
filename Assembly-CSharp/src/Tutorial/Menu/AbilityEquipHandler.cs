using Abilities.Menu;

namespace Tutorial.Menu
{
    /// <summary>
    /// Asks the player to equip an ability in the ability library; once one is equipped, points
    /// to the fight button and, on a tap, goes on to the successor.
    /// </summary>
    public class AbilityEquipHandler : TutorialHandler
    {
        private readonly AbilityLibrary _abilityLibrary;
        private readonly string _descriptionBeforeAbilityEquip;
        private readonly string _descriptionAfterAbilityEquip;

        public AbilityEquipHandler(AbilityLibrary abilityLibrary, string descriptionBeforeAbilityEquip, string descriptionAfterAbilityEquip)
        {
            _abilityLibrary = abilityLibrary;
            _descriptionBeforeAbilityEquip = descriptionBeforeAbilityEquip;
            _descriptionAfterAbilityEquip = descriptionAfterAbilityEquip;
        }

        public override void Show()
        {
            base.Show();
            _abilityLibrary.OnAbilityEquipped += OnAbilityEquipped;
            TutorialTip.Instance.ResetSize();
            TutorialTip.Instance.ActivateInteractableElement(0.5f, 0.57f, _descriptionBeforeAbilityEquip);
        }

        private void OnAbilityEquipped(int abilityId, bool equipped)
        {
            if (!equipped)
            {
                return;
            }

            _abilityLibrary.OnAbilityEquipped -= OnAbilityEquipped;
            TutorialTip.Instance.ActivateInteractableElement(_abilityLibrary.TutorialManager.InteractableFightButton, 0.7f, 0.35f, _descriptionAfterAbilityEquip, () =>
            {
                TutorialTip.Instance.Visible = false;
                TutorialTip.Instance.DeactivateCurrentInteractableElement();
                ShowSuccessor();
            });
        }

        public override void Dispose()
        {
            _abilityLibrary.OnAbilityEquipped -= OnAbilityEquipped;
        }
    }
}
