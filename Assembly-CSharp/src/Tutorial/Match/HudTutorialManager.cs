/*
 * Holds the four match HUD elements the tutorial can highlight: the whole screen, the attack
 * button, the joystick area and the cooldown bar. Each sits in an EZData variable context created
 * with a null value. Its Ninject-injected property reads and writes that context's Value, so
 * assigning the property replaces what the context holds.
 */
using EZData;
using Ninject;

namespace Tutorial.Match
{
    public class HudTutorialManager
    {
        /* AllSpace */
        public readonly EZData.VariableContext<TipInteractableElement> InteractableAllSpaceEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);
        
        /// <summary>
        /// Reading this before injection returns the null the context was created with.
        /// </summary>
        [Inject]
        public TipInteractableElement InteractableAllSpace
        {
            get
            {
                return InteractableAllSpaceEzVariableContext.Value;
            }
            set
            {
                InteractableAllSpaceEzVariableContext.Value = value;
            }
        }
        
        /* AttackButton */
        public readonly EZData.VariableContext<TipInteractableElement> InteractableAttackButtonEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);
        
        [Inject]
        public TipInteractableElement InteractableAttackButton
        {
            get
            {
                return InteractableAttackButtonEzVariableContext.Value;
            }
            set
            {
                InteractableAttackButtonEzVariableContext.Value = value;
            }
        }
        
        /* JoystickArea */
        public readonly EZData.VariableContext<TipInteractableElement> InteractableJoystickAreaEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);
        
        /// <summary>
        /// MovementHandler reads this through Hud.TutorialManager and passes it to
        /// TutorialTip.Instance.ActivateInteractableElement to highlight the joystick area.
        /// </summary>
        [Inject]
        public TipInteractableElement InteractableJoystickArea
        {
            get
            {
                return InteractableJoystickAreaEzVariableContext.Value;
            }
            set
            {
                InteractableJoystickAreaEzVariableContext.Value = value;
            }
        }
        
        /* CooldownBar */
        public readonly EZData.VariableContext<TipInteractableElement> InteractableCooldownBarEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);
        
        /// <summary>
        /// As with the others, the injected value lands in the public context field above, which UI
        /// code can reach directly.
        /// </summary>
        [Inject]
        public TipInteractableElement InteractableCooldownBar
        {
            get
            {
                return InteractableCooldownBarEzVariableContext.Value;
            }
            set
            {
                InteractableCooldownBarEzVariableContext.Value = value;
            }
        }
    }
}
