/*
 * Holds the header's bindable tutorial state. The CommonGrayscale flag is kept in a private EZData
 * property and exposed both as the property object and as a plain value. The back button element
 * is kept in a variable context created with null, whose Value the injected InteractableBackButton
 * property reads and writes.
 */
using EZData;
using Ninject;

namespace Tutorial.Menu
{
    public class HeaderTutorialManager
    {
        private readonly EZData.Property<bool> _privateCommonGrayscaleProperty = new EZData.Property<bool>();
        
        public Property<global::System.Boolean> CommonGrayscaleProperty
        {
            get
            {
                return _privateCommonGrayscaleProperty;
            }
        }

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

        /* backbutton */
        public readonly EZData.VariableContext<TipInteractableElement> InteractableBackButtonEzVariableContext = new EZData.VariableContext<TipInteractableElement>(null);
        
        /// <summary>
        /// Assigning this after injection replaces the element held by the context.
        /// </summary>
        [Inject]
        public TipInteractableElement InteractableBackButton
        {
            get
            {
                return InteractableBackButtonEzVariableContext.Value;
            }
            set
            {
                InteractableBackButtonEzVariableContext.Value = value;
            }
        }
    }
}
