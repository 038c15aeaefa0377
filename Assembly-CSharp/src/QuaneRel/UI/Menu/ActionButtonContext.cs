/*
 * Bindable model of one button in the actions popup. It carries a caption and tip text for display
 * and calls its stored delegate on click. Dispose drops the delegate, after which OnClick does
 * nothing.
 */
using System;
using EZData;

namespace QuaneRel.UI.Menu
{
    public class ActionButtonContext : EZData.Context, IDisposable
    {
        private readonly Property<string> _privateCaptionProperty = new Property<string>();
        private readonly Property<string> _privateTipTextProperty = new Property<string>();

        private ActionsPopup.ActionDelegate _action;

        /// <summary>
        /// ActionsPopup passes a wrapper that closes the popup before running the caller's action.
        /// </summary>
        public ActionButtonContext(string caption, string tipText, ActionsPopup.ActionDelegate action)
        {
            _action = action;
            Caption = caption;
            TipText = tipText;
        }

        public void OnClick()
        {
            // A null or disposed action turns the click into a no-op.
            if (_action != null) _action();
        }

        public void Dispose()
        {
            _action = null;
        }

        public Property<string> CaptionProperty
        {
            get { return _privateCaptionProperty; }
        }

        public string Caption
        {
            get { return CaptionProperty.GetValue(); }
            set { CaptionProperty.SetValue(value); }
        }

        public Property<string> TipTextProperty
        {
            get { return _privateTipTextProperty; }
        }

        public string TipText
        {
            get { return TipTextProperty.GetValue(); }
            set { TipTextProperty.SetValue(value); }
        }
    }
}
