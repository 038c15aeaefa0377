/*
 * Holds one table row for a popup view. SetCell stores the row in a variable context that the view
 * binds to. ShowPopup then hands the popup to the injected queue, and ClosePopup takes it out
 * again.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;

namespace QuaneRel.UI.Menu.Tables
{
    /// <summary>
    /// Popup with the details of one table row, queued with the other popups.
    /// </summary>
    public class TableCellPopup : EZData.Context, IQueablePopup
    {
        /// <summary>
        /// Starts with no row. The Cell accessors read and write this context's Value, so the
        /// popup's bindings follow whichever row was set last.
        /// </summary>
        public readonly VariableContext<LineListItemContext> CellEzVariableContext = new VariableContext<LineListItemContext>(null);

        [Inject]
        public PopupQueue PopupQueue { get; set; }

        public LineListItemContext Cell
        {
            get { return CellEzVariableContext.Value; }
            set { CellEzVariableContext.Value = value; }
        }

        public void SetCell(LineListItemContext cell)
        {
            Cell = cell;
        }

        public void ShowPopup()
        {
            PopupQueue.AddToQueue(this);
        }

        public void ClosePopup()
        {
            PopupQueue.RemoveFromQueue(this);
        }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
    }
}
