using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;
using UI.Menu;
using UnityClient;

namespace UI.Menu.ChangeSignature
{
    /// <summary>
    /// Popup that is used for changing user signature.
    /// </summary>
    public abstract class SignaturePopup : Context, IQueablePopup, IVisible
    {
        /// <summary>
        /// Change user's signature procedure.
        /// <para/>
        /// If signature changed successfully - notifies about its successfull condition via OnSignatureChanged event.
        /// </summary>
        public abstract void ChangeSignature();

        private readonly Property<string> _privateSignatureProperty = new Property<string>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        protected SignaturePopup(ShadowPopup shadowPopup)
        {
            // Registering with the shadow popup in the constructor ties every instance to it for
            // its whole lifetime.
            shadowPopup.Register(this);
        }

        /// <summary>
        /// Context <paramref name="Signature"/> property wrapper.
        /// </summary>
        public Property<string> SignatureProperty { get { return _privateSignatureProperty; } }
        /// <summary>
        /// User signature binding.
        /// </summary>
        public string Signature
        {
            get { return SignatureProperty.GetValue(); }
            set { SignatureProperty.SetValue(value); }
        }
        /// <summary>
        /// Context <paramref name="Visible"/> property wrapper.
        /// </summary>
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        /// <summary>
        /// Represents whether this model should be visible or hidden.
        /// </summary>
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
        /// <summary>
        /// Cancel user's signature changing.
        /// </summary>
        public void Cancel()
        {
            Visible = false;
        }

        [Inject]
        public PopupQueue PopupQueue { get; set; }

        public void ShowPopup()
        {
            PopupQueue.AddToQueue(this);
        }

        public void ClosePopup()
        {
            PopupQueue.RemoveFromQueue(this);
        }
    }
}
