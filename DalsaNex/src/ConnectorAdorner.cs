using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DalsaNex
{
    /// <summary>
    /// Draws a new line from its connector to the pointer. Released over another item, it joins
    /// that item's connector nearest the pointer.
    /// </summary>
    internal class ConnectorAdorner : Adorner
    {
        private DesignerCanvas canvas;
        private Connector source;
        private Point end;
        private Pen pen = new Pen(Brushes.LightSlateGray, 1);

        public ConnectorAdorner(DesignerCanvas canvas, Connector source)
            : base(canvas)
        {
            this.canvas = canvas;
            this.source = source;
            end = source.Position;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!IsMouseCaptured)
                {
                    CaptureMouse();
                }
                end = e.GetPosition(this);
                InvalidateVisual();
            }
            else
            {
                // The button came up off the page.
                AdornerLayer.GetAdornerLayer(canvas).Remove(this);
            }
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(this);
            ReleaseMouseCapture();
            AdornerLayer.GetAdornerLayer(canvas).Remove(this);
            // Connectors stand 4 out of their item's sides.
            DesignerItem sink = canvas.Children.OfType<DesignerItem>().LastOrDefault(item => item != source.ParentDesignerItem
                && new Rect(Canvas.GetLeft(item) - 4, Canvas.GetTop(item) - 4, item.Width + 8, item.Height + 8).Contains(point));
            if (sink != null)
            {
                List<Connector> connectors = new List<Connector>();
                canvas.GetConnectors(sink, connectors);
                canvas.connect(source, connectors.OrderBy(connector => (connector.Position - point).Length).First());
            }
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The transparent fill takes the pointer over the whole page.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            drawingContext.DrawLine(pen, source.Position, end);
        }
    }
}
