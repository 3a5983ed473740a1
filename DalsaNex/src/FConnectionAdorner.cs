/*
 * Draws two draggable square handles over a selected Connection so the user can move its source
 * and sink anchors. The constructor builds the thumbs and hooks their drag events. Each drag
 * writes the current mouse position straight into the matching anchor property of the connection,
 * and ArrangeOverride then centres each thumb on its anchor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;  // For Thumb
using System.Windows.Documents; // For Adorner
using System.Windows.Media;
using System.Windows.Input;

namespace DalsaNex
{
    internal class ConnectionAdorner : Adorner
    {
        private Thumb startThumb;
        private Thumb endThumb;
        private Connection selectedLine;
        private VisualCollection visualChildren;
        /// <summary>
        /// Shows the ends of a selected connection; the canvas is the one it lies on.
        /// </summary>
        public ConnectionAdorner(DesignerCanvas designerCanvas, Connection adornedElement)
            : base(adornedElement)
        {
            // The thumbs must be added to this collection as visual children, or they would
            // neither render nor receive mouse input; VisualChildrenCount and GetVisualChild
            // expose them from here.
            visualChildren = new VisualCollection(this);
            this.startThumb = new Thumb
            {
                Cursor = Cursors.Hand,
                Width = 10,
                Height = 10,
                Background = Brushes.Green
            };
            this.endThumb = new Thumb
            {
                Cursor = Cursors.Hand,
                Width = 10,
                Height = 10,
                Background = Brushes.BlueViolet
            };
            startThumb.DragDelta += new DragDeltaEventHandler(StartDragDelta);
            endThumb.DragDelta += new DragDeltaEventHandler(EndDragDelta);
            visualChildren.Add(startThumb);
            visualChildren.Add(endThumb);
            this.selectedLine = this.AdornedElement as Connection;
        }

        private void StartDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The position is measured against this adorner, the same frame ArrangeOverride uses
            // to place the thumbs, so the handle follows the pointer.
            Point p = Mouse.GetPosition(this);
            
            this.selectedLine.AnchorPositionSource = p;
        }

        private void EndDragDelta(object sender, DragDeltaEventArgs e)
        {
            Point p = Mouse.GetPosition(this);
            this.selectedLine.AnchorPositionSink = p;
        }

        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }
        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
        
        // Called by the layout system. This method positions the thumb controls.
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Reads the adorned element again on every layout pass rather than relying on the
            // field.
            selectedLine = this.AdornedElement as Connection;
            
            // For an anchor at (100, 40) and a 10-wide thumb, the rectangle starts at (95, 35),
            // centring the handle on the anchor.
            Rect startRect = new Rect(selectedLine.AnchorPositionSource.X - startThumb.Width/2, selectedLine.AnchorPositionSource.Y - startThumb.Width/2, startThumb.Width, startThumb.Height);
            startThumb.Arrange(startRect);
            
            Rect endRect = new Rect(selectedLine.AnchorPositionSink.X - endThumb.Width/2, selectedLine.AnchorPositionSink.Y - endThumb.Height/2, endThumb.Width, endThumb.Height); 
            endThumb.Arrange(endRect);
 
            // Takes the whole size offered, unchanged.
            return finalSize;
        }
    }
}
