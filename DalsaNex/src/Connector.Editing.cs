/*
 * A left press on a connector arms a drag, and the very next mouse move, if the button is still
 * down, adds a ConnectorAdorner that draws the new line.
 */
using System.Windows.Documents;
using System.Windows.Input;

namespace DalsaNex
{
    /// <summary>
    /// Dragging from a connector, an item's or a line's branch node, draws a new line.
    /// </summary>
    public partial class Connector
    {
        private bool pressed;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            pressed = true;
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (pressed && e.LeftButton == MouseButtonState.Pressed)
            {
                DesignerItem item = ParentDesignerItem;
                // A branch node has no item, so the canvas is its line's parent.
                DesignerCanvas canvas = (DesignerCanvas)(item != null ? item.Parent : branchConnection.Parent);
                AdornerLayer.GetAdornerLayer(canvas).Add(new ConnectorAdorner(canvas, this));
                e.Handled = true;
            }
            // Cleared on any move, so one press starts at most one line.
            pressed = false;
        }
    }
}
