/*
 * Holds the bindable state of the ability screen tutorial: grayscale flags for the screen and the
 * fight area, six highlightable elements, animators for the boost and fight buttons, and VFX
 * switches for both. Each flag and animator is a private EZData property, with one getter that
 * hands out the property object and one accessor that reads or writes its value. Each element sits
 * in a variable context whose Value its injected property mirrors. Activated is the only member
 * with logic.
 */
using EZData;
using Ninject;
using UnityEngine;

namespace Tutorial.Menu
{
    public class AbilityTutorialManager
    {
        /// <summary>
        /// Backing flag for Activated; no other member here writes it.
        /// </summary>
        private bool _activated;
        
        private readonly EZData.Property<bool> _privateCommonGrayscaleProperty = new EZData.Property<bool>();
        
        /// <summary>
        /// Returns the property object itself, which a binding needs; CommonGrayscale only moves
        /// values through it.
        /// </summary>
        public Property<global::System.Boolean> CommonGrayscaleProperty
        {
            get
            {
                return _privateCommonGrayscaleProperty;
            }
        }

        /// <summary>
        /// Writable directly as well as through Activated, so after a direct write it can differ
        /// from Activated.
        /// </summary>
        public global::System.Boolean CommonGrayscale
        {
            get
            {
                return CommonGrayscaleProperty.GetValue();
            }
            set
            {
                CommonGrayscaleProperty.SetValue(value);
            }
        }

        private readonly EZData.Property<bool> _privateFightGrayscaleProperty = new EZData.Property<bool>();
        
        /// <summary>
        /// Separate from CommonGrayscale; setting Activated leaves it unchanged.
        /// </summary>
        public Property<global::System.Boolean> FightGrayscaleProperty
        {
            get
            {
                return _privateFightGrayscaleProperty;
            }
        }

        public global::System.Boolean FightGrayscale
        {
            get
            {
                return FightGrayscaleProperty.GetValue();
            }
            set
            {
                FightGrayscaleProperty.SetValue(value);
            }
        }

        /// <summary>
        /// Created holding null; the injected InteractableAbilityScreen property fills it.
        /// </summary>
        public readonly EZData.VariableContext<TipInteractableElement> InteractableAbilityScreenEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);

        /// <summary>
        /// Reads and writes go straight to the context above, so a later assignment replaces the
        /// injected element for anything holding the context.
        /// </summary>
        [Inject]
        public TipInteractableElement InteractableAbilityScreen
        {
            get
            {
                return InteractableAbilityScreenEzVariableContext.Value;
            }
            set
            {
                InteractableAbilityScreenEzVariableContext.Value = value;
            }
        }

        /// <summary>
        /// The total cost, description, boost, slot info and fight button elements below follow the
        /// same pattern: a context created with null and an injected property over its Value.
        /// </summary>
        public readonly EZData.VariableContext<TipInteractableElement> InteractableTotalCostEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);

        [Inject]
        public TipInteractableElement InteractableTotalCost
        {
            get
            {
                return InteractableTotalCostEzVariableContext.Value;
            }
            set
            {
                InteractableTotalCostEzVariableContext.Value = value;
            }
        }

        public readonly EZData.VariableContext<TipInteractableElement> InteractableDescriptionEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);

        [Inject]
        public TipInteractableElement InteractableDescription
        {
            get
            {
                return InteractableDescriptionEzVariableContext.Value;
            }
            set
            {
                InteractableDescriptionEzVariableContext.Value = value;
            }
        }

        public readonly EZData.VariableContext<TipInteractableElement> InteractableBoostEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);

        [Inject]
        public TipInteractableElement InteractableBoost
        {
            get
            {
                return InteractableBoostEzVariableContext.Value;
            }
            set
            {
                InteractableBoostEzVariableContext.Value = value;
            }
        }

        public readonly EZData.VariableContext<TipInteractableElement> InteractableSlotInfoEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);

        [Inject]
        public TipInteractableElement InteractableSlotInfo
        {
            get
            {
                return InteractableSlotInfoEzVariableContext.Value;
            }
            set
            {
                InteractableSlotInfoEzVariableContext.Value = value;
            }
        }

        /// <summary>
        /// This is the last of the six elements; its context is public like the others, so UI code
        /// can bind to it directly.
        /// </summary>
        public readonly EZData.VariableContext<TipInteractableElement> InteractableFightButtonEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);

        [Inject]
        public TipInteractableElement InteractableFightButton
        {
            get
            {
                return InteractableFightButtonEzVariableContext.Value;
            }
            set
            {
                InteractableFightButtonEzVariableContext.Value = value;
            }
        }

        /// <summary>
        /// The two animators are not injected; they are set only through their accessors or their
        /// property objects.
        /// </summary>
        private readonly EZData.Property<Animator> _privateBoostButtonAnimatorProperty = new EZData.Property<Animator>();
        
        public Property<global::UnityEngine.Animator> BoostButtonAnimatorProperty
        {
            get
            {
                return _privateBoostButtonAnimatorProperty;
            }
        }

        /// <summary>
        /// Returns whatever was last stored through this accessor or through
        /// BoostButtonAnimatorProperty, since both reach the same property.
        /// </summary>
        public global::UnityEngine.Animator BoostButtonAnimator
        {
            get
            {
                return BoostButtonAnimatorProperty.GetValue();
            }
            set
            {
                BoostButtonAnimatorProperty.SetValue(value);
            }
        }

        private readonly EZData.Property<Animator> _privateFightButtonAnimatorProperty = new EZData.Property<Animator>();
        
        public Property<global::UnityEngine.Animator> FightButtonAnimatorProperty
        {
            get
            {
                return _privateFightButtonAnimatorProperty;
            }
        }

        public global::UnityEngine.Animator FightButtonAnimator
        {
            get
            {
                return FightButtonAnimatorProperty.GetValue();
            }
            set
            {
                FightButtonAnimatorProperty.SetValue(value);
            }
        }

        /// <summary>
        /// The fight and boost VFX switches are independent booleans; nothing here ties them to the
        /// grayscale flags or to Activated.
        /// </summary>
        private readonly EZData.Property<bool> _privateFightVfxEnabledProperty = new EZData.Property<bool>();
        
        public Property<global::System.Boolean> FightVfxEnabledProperty
        {
            get
            {
                return _privateFightVfxEnabledProperty;
            }
        }

        public global::System.Boolean FightVfxEnabled
        {
            get
            {
                return FightVfxEnabledProperty.GetValue();
            }
            set
            {
                FightVfxEnabledProperty.SetValue(value);
            }
        }

        private readonly EZData.Property<bool> _privateBoostVfxEnabledProperty = new EZData.Property<bool>();
        
        public Property<global::System.Boolean> BoostVfxEnabledProperty
        {
            get
            {
                return _privateBoostVfxEnabledProperty;
            }
        }

        public global::System.Boolean BoostVfxEnabled
        {
            get
            {
                return BoostVfxEnabledProperty.GetValue();
            }
            set
            {
                BoostVfxEnabledProperty.SetValue(value);
            }
        }

        /// <summary>
        /// Setting this also writes the same value to CommonGrayscale: true turns the common
        /// grayscale on and false turns it off, while FightGrayscale is left untouched.
        /// </summary>
        public bool Activated
        {
            get { return _activated;}
            set
            {
                _activated = value;
                CommonGrayscale = value;
            }
        }
    }
}
