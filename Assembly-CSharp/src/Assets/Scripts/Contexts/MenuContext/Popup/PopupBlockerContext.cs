/*
 * Shows a blocking wait popup while an in-app purchase runs, and hides it when the store is ready
 * to purchase again. Initialize, called through Ninject's IInitializable, runs Configurate.
 * Configurate subscribes twice to the adapter's Status stream: a Purchase status calls Show with
 * the default message, and ReadyToPurchase calls Hide. Both subscriptions share one
 * CompositeDisposable, so Dispose ends them together. Visible and Message are EZData properties
 * for UI binding.
 */
using System;
using UniRx;
using UnityClient.Store.IAP;

namespace Assets.Scripts.Contexts.MenuContext.Popup
{
    public class PopupBlockerContext : EZData.Context, Ninject.IInitializable, IDisposable
    {
        /// <summary>
        /// Holds both Status subscriptions made in Configurate; disposing it stops all reactions to
        /// store status.
        /// </summary>
        private readonly CompositeDisposable _disposable;
        private readonly IInAppAdapter _inAppAdapter;

        private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
        private readonly EZData.Property<string> _privateMessageProperty = new EZData.Property<string>();

        public PopupBlockerContext(IInAppAdapter inAppAdapter)
        {          
            _inAppAdapter = inAppAdapter;
            _disposable = new CompositeDisposable();
        }
        
        public void Initialize()
        {
            Configurate();
        }

        /// <summary>
        /// Each call adds two more subscriptions to the same disposable, so calling it again after
        /// Initialize makes Show and Hide run twice per status change.
        /// </summary>
        public void Configurate()
        {
            _inAppAdapter.Status
                .Where(status => status == IapAdapter.IapStatus.Purchase)
                .Subscribe(_ => Show()).AddTo(_disposable);
            _inAppAdapter.Status
                .Where(status => status == IapAdapter.IapStatus.ReadyToPurchase)
                .Subscribe(_ => Hide()).AddTo(_disposable);
        }
        
        /// <summary>
        /// A null or empty message falls back to the default text. Message is set before Visible,
        /// so bound UI already has the text when it turns visible.
        /// </summary>
        public void Show(string message = null)
        {
            if (string.IsNullOrEmpty(message))
            {
                message = "Please wait while we communicate with the server.";
            }
            Message = message;
            Visible = true;
        }

        /// <summary>
        /// Message is left as it was; the next Show overwrites it.
        /// </summary>
        public void Hide()
        {
            Visible = false;
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        public EZData.Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value, false); } }

        public EZData.Property<string> MessageProperty { get { return _privateMessageProperty; } }
        public string Message { get { return MessageProperty.GetValue(); } set { MessageProperty.SetValue(value, false); } }
    }
}
