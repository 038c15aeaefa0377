/*
 * Holds a window's id, name, visibility and optional previous window. Ninject calls the two
 * injected setters after construction, registering the window with the windows handler and the
 * handler context. Show and Close only flip Visible and report the change through the context, so
 * the context must be injected before either is called.
 */
using Ninject;

namespace UnityClient.UI.Orden
{
    public class OrdenWindow : IOrdenWindow, IVisible
    {
        public OrdenWindow(int id, string name)
        {
            Id = id;
            Name = name;
        }

        private IOrdenWindowsHandler _windowsHandler;
        private IGenericHandlerContext<IOrdenWindow> _context;

        public object[] Parameters { get; set; }

        [Inject]
        public void SetWindowsHandler(IOrdenWindowsHandler windowsHandler)
        {
            _windowsHandler = windowsHandler;
            // Registration happens as soon as injection supplies the handler.
            _windowsHandler.RegisterWindow(this);
        }

        [Inject]
        public void SetWindowsHandlerContext(IGenericHandlerContext<IOrdenWindow> context)
        {
            _context = context;
            _context.Register(this);
        }

        public string Name { get; private set; }
        public int Id { get; private set; }

        public IOrdenWindow PreviousWindow { get; set; }

        public void OpenPreviousWindow()
        {
            // Without a previous window, nothing is shown.
            if (PreviousWindow == null)
            {
                return;
            }

            // This window's own Visible is left unchanged; callers close it separately.
            PreviousWindow.Show();
        }

        public bool Visible { get; set; }

        public void Show()
        {
            Visible = true;
            // Visible is set before Update so the context sees the new state.
            _context.Update(this);
        }

        public void Close()
        {
            Visible = false;
            _context.Update(this);
        }
    }
}
