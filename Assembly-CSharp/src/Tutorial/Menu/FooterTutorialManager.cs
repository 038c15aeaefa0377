/*
 * Holds the footer's one bindable flag, CommonGrayscale, as a private EZData property.
 * CommonGrayscaleProperty hands out the property object for binding, and CommonGrayscale reads and
 * writes its value.
 */
using EZData;

namespace Tutorial.Menu
{
    public class FooterTutorialManager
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
    }
}
