// Stand-in for an outside zoom and pan control that no package registry serves; it has only the
// members this program calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZoomAndPan
{
    /// <summary>
    /// Shows its content scaled and shifted by ContentOffsetX/Y (in content units) over its
    /// Background. As IScrollInfo it lets the surrounding ScrollViewer's bars move the content.
    /// </summary>
    public class ZoomAndPanControl : ContentControl, IScrollInfo
    {
        private const double line = 20;
        private double scale = 1;
        private double offsetX;
        private double offsetY;
        private Size extent;
        private Size viewport;

        public double MinContentScale { get; set; }

        public double ContentOffsetX
        {
            get { return offsetX; }
            set { offsetX = value; InvalidateMeasure(); }
        }

        public double ContentOffsetY
        {
            get { return offsetY; }
            set { offsetY = value; InvalidateMeasure(); }
        }

        /// <summary>
        /// Zooms (at once, not animated) and scrolls so that contentRect, in content coordinates,
        /// fills the view, never below MinContentScale nor above ten times.
        /// </summary>
        public void AnimatedZoomTo(Rect contentRect)
        {
            // A tab selected just before this call is laid out first, so the view size is known.
            UpdateLayout();
            // A band of no size would zoom without end: the zoom stops at ten times.
            scale = Math.Max(MinContentScale, Math.Min(10, Math.Min(viewport.Width / contentRect.Width, viewport.Height / contentRect.Height)));
            ContentOffsetX = contentRect.X + (contentRect.Width - viewport.Width / scale) / 2;
            ContentOffsetY = contentRect.Y + (contentRect.Height - viewport.Height / scale) / 2;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            extent = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(Math.Min(constraint.Width, extent.Width * scale), Math.Min(constraint.Height, extent.Height * scale));
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            viewport = arrangeBounds;
            base.ArrangeOverride(extent);
            if (VisualChildrenCount > 0)
            {
                ((UIElement)GetVisualChild(0)).RenderTransform = new MatrixTransform(scale, 0, 0, scale, -offsetX * scale, -offsetY * scale);
            }
            ScrollOwner?.InvalidateScrollInfo();
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        public bool CanVerticallyScroll { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        public ScrollViewer ScrollOwner { get; set; }
        public double ExtentWidth => extent.Width * scale;
        public double ExtentHeight => extent.Height * scale;
        public double ViewportWidth => viewport.Width;
        public double ViewportHeight => viewport.Height;
        public double HorizontalOffset => offsetX * scale;
        public double VerticalOffset => offsetY * scale;

        public void LineUp() => SetVerticalOffset(VerticalOffset - line);
        public void LineDown() => SetVerticalOffset(VerticalOffset + line);
        public void LineLeft() => SetHorizontalOffset(HorizontalOffset - line);
        public void LineRight() => SetHorizontalOffset(HorizontalOffset + line);
        public void PageUp() => SetVerticalOffset(VerticalOffset - ViewportHeight);
        public void PageDown() => SetVerticalOffset(VerticalOffset + ViewportHeight);
        public void PageLeft() => SetHorizontalOffset(HorizontalOffset - ViewportWidth);
        public void PageRight() => SetHorizontalOffset(HorizontalOffset + ViewportWidth);
        public void MouseWheelUp() => SetVerticalOffset(VerticalOffset - 3 * line);
        public void MouseWheelDown() => SetVerticalOffset(VerticalOffset + 3 * line);
        public void MouseWheelLeft() => SetHorizontalOffset(HorizontalOffset - 3 * line);
        public void MouseWheelRight() => SetHorizontalOffset(HorizontalOffset + 3 * line);

        public void SetHorizontalOffset(double offset)
        {
            ContentOffsetX = Math.Max(0, Math.Min(offset, ExtentWidth - ViewportWidth)) / scale;
        }

        public void SetVerticalOffset(double offset)
        {
            ContentOffsetY = Math.Max(0, Math.Min(offset, ExtentHeight - ViewportHeight)) / scale;
        }

        /// <summary>Leaves the view where it is.</summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }
    }
}
