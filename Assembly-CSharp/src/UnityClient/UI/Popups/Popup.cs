/*
 * Popup model with id and name whose visibility Show and Close toggle. Ninject injection registers
 * it with the popup handler and the handler context, and each toggle is then pushed to the context
 * through Update. Show and Close therefore need the context injected first.
 */
using Ninject;

namespace UnityClient.UI.Popups
{
    public class Popup : IPopup, IVisible
    {
        public Popup(int id, string name)
        {
            Id = id;
            Name = name;
        }

        private IPopupHandler _popupHandler;
        private IGenericHandlerContext<IPopup> _context;

        [Inject]
        public void SetPopupHandler(IPopupHandler popupHandler)
        {
            _popupHandler = popupHandler;
            _popupHandler.Register(this);
        }

        [Inject]
        public void SetHandlerContext(IGenericHandlerContext<IPopup> context)
        {
            _context = context;
            _context.Register(this);
        }

        public void Show()
        {
            Visible = true;
            // Update runs after Visible changes, so the context reads the new value.
            _context.Update(this);
        }

        public void Close()
        {
            Visible = false;
            _context.Update(this);
        }

        public string Name { get; private set; }
        public int Id { get; private set; }
        /// <summary>
        /// The getter is private, so only this class can read the parameters.
        /// </summary>
        public object[] Parameters { private get; set; }
        public bool Visible { get; set; }
    }
}
