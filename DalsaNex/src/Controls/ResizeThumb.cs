/*
 * Resizes the selected designer items when this thumb is dragged. Each drag delta is snapped to a
 * 20-unit grid, then clamped so that no selected item shrinks below its minimum size and none
 * moves its top or left past 0. The clamped delta becomes a scale ratio. The ratio goes to one of
 * four edge handlers, picked by the thumb's own alignment, for each selected item with an empty
 * ParentID. The handler moves and resizes the item's group members so the opposite edge of the
 * dragged item stays fixed, then copies the new size onto the content control for six recognised
 * itemType strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Linq;
using System;

namespace DalsaNex.Controls
{
    public class ResizeThumb : Thumb
    {
        public ResizeThumb()
        {
            // The handler is attached once here, so every DragDelta raised by this thumb goes
            // through the snapping and clamping below.
            DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
        }

        /// <summary>
        /// Runs only when the DataContext is a DesignerItem whose visual parent is a DesignerCanvas
        /// and that item is selected; otherwise the event stays unhandled and nothing moves.
        /// </summary>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DesignerItem designerItem = this.DataContext as DesignerItem;

            if (designerItem != null)
            {
                DesignerCanvas designerCanvas = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;

                if (designerCanvas != null)
                {
                    if (designerItem.IsSelected)
                    {
                        // The limits and the loop both cover the whole selection, so dragging one
                        // item's thumb resizes every selected item together.
                        var selectedItems = designerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>();

                        double min_Left, min_Top, min_DeltaHorizontal, min_DeltaVertical;

                        // Limits are computed once per event, before any item changes size, so all
                        // items in this event are clamped against the same pre-resize values.
                        this.CalculateDragLimits(selectedItems, out min_Left, out min_Top, out min_DeltaHorizontal, out min_DeltaVertical);

                        foreach (DesignerItem item in selectedItems)
                        {
                            // Only items whose ParentID is Guid.Empty are resized directly; others
                            // change only if GetGroupMembers returns them for such an item.
                            if (item != null && item.ParentID == Guid.Empty)
                            {
                                int divide = 0;
                                // Snaps the vertical change to a multiple of 20. Convert.ToInt32
                                // rounds to an integer, integer division truncates toward zero,
                                // and a remainder above 10 adds one step. For 35: 35/20 = 1 with
                                // remainder 15, so 2 steps and divX = 40. For 25 it stays 1 step,
                                // 20. A negative remainder is never above 10, so -35 gives -20.
                                divide = Convert.ToInt32(e.VerticalChange) / 20;
                                if ((e.VerticalChange % 20) > 10) { divide = divide + 1; }

                                double divX = divide * 20;

                                int divi = 0;
                                // Same snapping for the horizontal change, giving divXX; for
                                // example, 12 gives 0 steps with remainder 12, so 1 step and 20.
                                divi = Convert.ToInt32(e.HorizontalChange) / 20;
                                if ((e.HorizontalChange % 20) > 10) { divi = divi + 1; }

                                double divXX = divi * 20;

                                // The thumb's VerticalAlignment picks the edge; any other
                                // alignment leaves height unchanged. A corner thumb runs one
                                // vertical and one horizontal case.
                                switch (this.VerticalAlignment)
                                {
                                    case VerticalAlignment.Bottom:
                                        // Dragging the bottom down gives a positive divX, a
                                        // negative delta and a ratio above 1. The Min caps
                                        // shrinking at the smallest ActualHeight minus MinHeight
                                        // in the selection. For height 100, MinHeight 60 and an
                                        // upward drag of 60, the delta is Min(60, 40) = 40 and the
                                        // ratio is 0.6.
                                        var double_DeltaVertical = Math.Min(-divX, min_DeltaVertical);
                                        // Example: height 100 and divX 40 give delta -40 and ratio
                                        // 1.4, so the item becomes 140 high.
                                        var ratio_V = (item.ActualHeight - double_DeltaVertical) / item.ActualHeight;
                                        this.DragBottom(ratio_V, item, designerCanvas.SelectionService);
                                        break;
                                    case VerticalAlignment.Top:
                                        var top = Canvas.GetTop(item);
                                        // Here a positive divX (dragging down) shrinks the item,
                                        // and Max(-min_Top, divX) stops an upward drag from
                                        // pushing the topmost selected item above 0. With min_Top
                                        // 30, height 100 and an upward drag of 60, the delta is
                                        // -30 and the ratio is 1.3.
                                        double_DeltaVertical = Math.Min(Math.Max(-min_Top, divX), min_DeltaVertical);
                                        ratio_V = (item.ActualHeight - double_DeltaVertical) / item.ActualHeight;
                                        this.DragTop(ratio_V, item, designerCanvas.SelectionService);
                                        break;
                                }

                                switch (this.HorizontalAlignment)
                                {
                                    case HorizontalAlignment.Left:    
                                        var left = Canvas.GetLeft(item);
                                        // Mirrors the Top case: min_Left keeps the leftmost
                                        // selected item from going past 0, and min_DeltaHorizontal
                                        // keeps each item at or above its MinWidth.
                                        var double_DeltaHorizontal = Math.Min(Math.Max(-min_Left, divXX), min_DeltaHorizontal);
                                        var ratio_H = (item.ActualWidth - double_DeltaHorizontal) / item.ActualWidth;
                                        this.DragLeft(ratio_H, item, designerCanvas.SelectionService);
                                        break;
                                    case HorizontalAlignment.Right:
                                        // Mirrors the Bottom case: dragging right gives a negative
                                        // delta and a ratio above 1, and only shrinking is capped.
                                        double_DeltaHorizontal = Math.Min(-divXX, min_DeltaHorizontal);
                                        ratio_H = (item.ActualWidth - double_DeltaHorizontal) / item.ActualWidth;
                                        this.DragRight(ratio_H, item, designerCanvas.SelectionService);
                                        break;
                                }
                            }
                        }
                        // Set only when the dragged item was selected; a drag from an unselected
                        // item's thumb falls through without resizing.
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the dragged item's right edge fixed: each member's left moves by its distance to
        /// that edge times (scale - 1). With left 100, Width 50 (right edge 150) and scale 1.2, a
        /// member at left 100 moves to 90 and grows to 60 wide, again ending at 150.
        /// </summary>
        private void DragLeft(double scale, DesignerItem item, SelectionService selectionService)
        {
            var groupMembers = selectionService.GetGroupMembers(item).Cast<DesignerItem>();

            // The anchor edge uses Width while members scale from ActualWidth; the right edge
            // stays exactly in place only when the two agree.
            var right = Canvas.GetLeft(item) + item.Width;

            foreach (DesignerItem designerItem in groupMembers)
            {
                var left = Canvas.GetLeft(designerItem);
                var delta = (right - left) * (scale - 1);
                     
                Canvas.SetLeft(designerItem, left - delta);
                designerItem.Width = designerItem.ActualWidth * scale;

                // The content's own Width is matched so the visible shape follows the resize. Each
                // cast expects the content type paired with that itemType string and throws
                // InvalidCastException if it differs. Other itemType values resize only the
                // container.
                if(designerItem.itemType == "Block")
                {
                    VisualBlock vb = (VisualBlock)designerItem.Content;
                    vb.Width = designerItem.Width;
                    designerItem.Content = vb;
                }
                if (designerItem.itemType == "TitleBlock")
                {
                    TitleBlock tb = (TitleBlock)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }

                if(designerItem.itemType =="Comment")
                {
                    System.Windows.Controls.TextBlock tb = (System.Windows.Controls.TextBlock)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }

                if(designerItem.itemType == "DataTagFlag")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }

                if(designerItem.itemType == "OffpageConnector")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "AlarmTagFlag")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of DragLeft: the dragged item's bottom (Canvas top plus Height)
        /// stays fixed, while members shift by their distance to it times (scale - 1) and take
        /// ActualHeight times scale.
        /// </summary>
        private void DragTop(double scale, DesignerItem item, SelectionService selectionService)
        {
            var groupMembers = selectionService.GetGroupMembers(item).Cast<DesignerItem>();

            var bottom = Canvas.GetTop(item) + item.Height;

            foreach (DesignerItem designerItem in groupMembers)
            {

                var top = Canvas.GetTop(designerItem);
                var delta = (bottom - top) * (scale - 1);

                Canvas.SetTop(designerItem, top - delta);
                designerItem.Height = designerItem.ActualHeight * scale;

                if (designerItem.itemType == "Block")
                {
                    VisualBlock vb = (VisualBlock)designerItem.Content;
                    vb.Height = designerItem.Height;
                    designerItem.Content = vb;
                }
                if (designerItem.itemType == "TitleBlock")
                {
                    TitleBlock tb = (TitleBlock)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }
                if(designerItem.itemType == "Comment")
                {
                    System.Windows.Controls.TextBlock tb = (System.Windows.Controls.TextBlock)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "DataTagFlag")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "OffpageConnector")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "AlarmTagFlag")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }

            }
        }

        /// <summary>
        /// Keeps the dragged item's left edge fixed: a member's left shifts by its offset from that
        /// edge times (scale - 1), so the dragged item itself (offset 0) only widens rightward.
        /// With the anchor at left 100 and scale 1.5, a member at 140 moves to 160.
        /// </summary>
        private void DragRight(double scale, DesignerItem item, SelectionService selectionService)
        {
            var groupMembers = selectionService.GetGroupMembers(item).Cast<DesignerItem>();

            var left = Canvas.GetLeft(item);

            foreach (DesignerItem designerItem in groupMembers)
            {
                // assume ratio stays constant
                var right = Canvas.GetLeft(designerItem);
                var delta = (right - left) * (scale - 1);

                Canvas.SetLeft(designerItem, right + delta);
                designerItem.Width = designerItem.ActualWidth * scale;

                if (designerItem.itemType == "Block")
                {
                    VisualBlock vb = (VisualBlock)designerItem.Content;
                    vb.Width = designerItem.Width;
                    designerItem.Content = vb;
                }
                if (designerItem.itemType == "TitleBlock")
                {
                    TitleBlock tb = (TitleBlock)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }
                if (designerItem.itemType == "Comment")
                {
                    System.Windows.Controls.TextBlock tb = (System.Windows.Controls.TextBlock)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "DataTagFlag")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "OffpageConnector")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "AlarmTagFlag")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Width = designerItem.Width;
                    designerItem.Content = tb;
                }

            }
        }

        /// <summary>
        /// Vertical counterpart of DragRight: the dragged item's top stays put, and members move by
        /// their offset from that top times (scale - 1).
        /// </summary>
        private void DragBottom(double scale, DesignerItem item, SelectionService selectionService)
        {
            var groupMembers = selectionService.GetGroupMembers(item).Cast<DesignerItem>();

            var top = Canvas.GetTop(item);

            foreach (DesignerItem designerItem in groupMembers)
            {
                // assume ratio stays constant
                var bottom = Canvas.GetTop(designerItem);
                var delta = (bottom - top) * (scale - 1);

                Canvas.SetTop(designerItem, bottom + delta);
                designerItem.Height = designerItem.ActualHeight * scale;

                if (designerItem.itemType == "Block")
                {
                    VisualBlock vb = (VisualBlock)designerItem.Content;
                    vb.Height = designerItem.Height;
                    designerItem.Content = vb;
                }
                if (designerItem.itemType == "TitleBlock")
                {
                    TitleBlock tb = (TitleBlock)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "Comment")
                {
                    System.Windows.Controls.TextBlock tb = (System.Windows.Controls.TextBlock)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "DataTagFlag")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "OffpageConnector")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }

                if (designerItem.itemType == "AlarmTagFlag")
                {
                    System.Windows.Controls.Border tb = (System.Windows.Controls.Border)designerItem.Content;
                    tb.Height = designerItem.Height;
                    designerItem.Content = tb;
                }
            }
        }

        /// <summary>
        /// Produces the clamps used by the drag handler: the smallest Canvas left and top among the
        /// items, and the smallest room any item has above its MinWidth and MinHeight.
        /// </summary>
        private void CalculateDragLimits(System.Collections.Generic.IEnumerable<DesignerItem> selectedItems,
            out double minLeft, out double minTop, out double minDeltaHorizontal, out double minDeltaVertical)
        {
            // Each running minimum starts at MaxValue, so with no items all four stay at MaxValue
            // and the clamps have no effect.
            minLeft = double.MaxValue;
            minTop = double.MaxValue;
            minDeltaHorizontal = double.MaxValue;
            minDeltaVertical = double.MaxValue;

            // drag limits are set by currently selected items.
            foreach (DesignerItem item in selectedItems)
            {
                var itemLeft = Canvas.GetLeft(item);
                var itemTop = Canvas.GetTop(item);

                // An item with no Canvas.Left or Canvas.Top reads as NaN and forces the limit to
                // 0; later items can then only keep it at 0 or lower it.
                minLeft = double.IsNaN(itemLeft) ? 0 : Math.Min(itemLeft, minLeft);
                minTop = double.IsNaN(itemTop) ? 0 : Math.Min(itemTop, minTop);

                // Room to shrink is ActualHeight minus MinHeight; for example, 100 and 60 give 40,
                // and the smallest such value across the selection becomes the cap.
                minDeltaVertical = Math.Min(minDeltaVertical, item.ActualHeight - item.MinHeight);
                minDeltaHorizontal = Math.Min(minDeltaHorizontal, item.ActualWidth - item.MinWidth);
            }
        }
    }
}
