/*
 * Draws a dashed selection rectangle over a DesignerCanvas while the left button is held, and
 * live-selects the children it fully encloses. Each mouse move updates the end point, rebuilds the
 * selection and redraws. On mouse up the adorner removes itself from the canvas's adorner layer
 * and, if left Ctrl is down, animates the enclosing zoom control to the rectangle.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;

namespace DalsaNex
{
    public class RubberbandAdorner : Adorner
    {
        /// <summary>
        /// startPoint is fixed at construction; endPoint stays null until the first move with the
        /// left button pressed, and nothing is drawn or zoomed until both exist.
        /// </summary>
        Point? startPoint;
        Point? endPoint;
        Pen rubberbandPen;

        DesignerCanvas designerCanvas;


        Border designBorder;

        ZoomAndPan.ZoomAndPanControl designZoomer;

        public RubberbandAdorner(DesignerCanvas designerCanvas, Point? dragStartPoint)
            : base(designerCanvas)
        {
           
            this.designerCanvas = designerCanvas;
            // Requires the canvas's parent to be a Border whose parent is a
            // ZoomAndPan.ZoomAndPanControl; any other layout throws InvalidCastException here.
            this.designBorder = (Border)this.designerCanvas.Parent;
            this.designZoomer = (ZoomAndPan.ZoomAndPanControl)this.designBorder.Parent;

            this.startPoint = dragStartPoint;
            this.rubberbandPen = new Pen(Brushes.LightSlateGray, 1);
            this.rubberbandPen.DashStyle = new DashStyle(new double[] { 2 }, 1);
            
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capturing keeps move and up events coming to the adorner even after the pointer
                // leaves it.
                if (!this.IsMouseCaptured)
                    this.CaptureMouse();

                endPoint = e.GetPosition(this);
                UpdateSelection();

                this.InvalidateVisual();
            }
            else
            {
                if (this.IsMouseCaptured) this.ReleaseMouseCapture();
            }

            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // release mouse capture
            if (this.IsMouseCaptured) this.ReleaseMouseCapture();

            // remove this adorner from adorner layer
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this.designerCanvas);
            if (adornerLayer != null)
                adornerLayer.Remove(this);

            // Only left Ctrl is checked; without it, release just keeps whatever UpdateSelection
            // last chose.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && startPoint.HasValue && endPoint.HasValue)
            {
                ZoomaboutSelection(startPoint, endPoint);
            }               

            e.Handled = true;
        }

        private void ZoomaboutSelection(Point? startPoint, Point? endPoint)
        {         
            // A Rect built from two points covers both corners in any drag direction, so dragging
            // up or left still zooms to a valid rectangle.
            Rect selectedRect = new Rect(startPoint.Value, endPoint.Value);
            designZoomer.AnimatedZoomTo(selectedRect);
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {         
            base.OnRender(drawingContext);

            // without a background the OnMouseMove event would not be fired
            // Alternative: implement a Canvas as a child of this adorner, like
            // the ConnectionAdorner does.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            if (startPoint.HasValue &&  endPoint.HasValue)
                drawingContext.DrawRectangle(Brushes.Transparent, this.rubberbandPen, new Rect(startPoint.Value, endPoint.Value));
        }

        private void UpdateSelection()
        {
            // The selection is rebuilt from scratch on every move, so items left outside a
            // shrinking rectangle are deselected.
            this.designerCanvas.SelectionService.ClearSelection();
            Rect rubberBand = new Rect(startPoint.Value, endPoint.Value);
            foreach (Control item in this.designerCanvas.Children)
            {
                Rect itemRect = VisualTreeHelper.GetDescendantBounds(item);
                GeneralTransform itemtransform = item.TransformToAncestor(this.designerCanvas);
                Point itemPosition = itemtransform.Transform(new Point(0,0));                   

                Rect itemBounds = item.TransformToAncestor(this.designerCanvas)
                    .TransformBounds(itemRect);

                // For non-connection children, bounds are the child's origin in canvas coordinates
                // plus its Width and Height; Connections use their transformed descendant bounds
                // instead.
                Rect itemBound2 = new Rect(itemPosition.X, itemPosition.Y, item.Width, item.Height);
                  

                if ((item as Connection) != null)
                {
                    // Contains requires the whole bounds inside the rubberband, so partly covered
                    // items are not selected.
                    if (rubberBand.Contains(itemBounds))
                    {
                        this.designerCanvas.SelectionService.AddToSelection(item as ISelectable);
                    }
                }
                else
                {
                    if (rubberBand.Contains(itemBound2))
                    {
                        DesignerItem designerItem = item as DesignerItem;
                        this.designerCanvas.SelectionService.AddToSelection(designerItem);
                    }
                }
                                   
            }
        }
    }
}
