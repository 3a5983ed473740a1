/*
 * Drives an item's interaction on its page. A preview press updates the canvas's SelectionService,
 * and a right press also builds a menu for tag items. Drags of the template's move thumb then
 * shift every selected item together. A double click opens the editor that matches itemType, and
 * an edit that reports a change sets GlobalVariables.ChangesMade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BelviLia;
using DalsaNex.Resources;

namespace DalsaNex
{
    /// <summary>
    /// Selecting, moving and editing an item, and its menu.
    /// </summary>
    public partial class DesignerItem
    {
        public override void OnApplyTemplate()
        {
            // PART_MoveThumb must exist in the template as a Thumb; if it is missing or of another
            // type, the hookup after this call throws.
            base.OnApplyTemplate();
            ((Thumb)GetTemplateChild("PART_MoveThumb")).DragDelta += move;
        }

        /// <summary>
        /// A click selects the item, Ctrl or Shift toggles it; a right click also builds its menu.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Items not placed directly on a DesignerCanvas ignore presses for selection and
            // menus.
            DesignerCanvas canvas = Parent as DesignerCanvas;
            if (canvas != null)
            {
                SelectionService selection = canvas.SelectionService;
                // Without Ctrl or Shift, pressing an already selected item keeps the selection as
                // it is, so a drag that starts there moves the whole group.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == ModifierKeys.None)
                {
                    if (!IsSelected)
                    {
                        selection.SelectItem(this);
                    }
                }
                else if (IsSelected)
                {
                    selection.RemoveFromSelection(this);
                }
                else
                {
                    selection.AddToSelection(this);
                }
                Focus();
                if (e.ChangedButton == MouseButton.Right)
                {
                    // Built from the selection as this press left it; a null menu leaves non-tag
                    // items without one.
                    ContextMenu = makeContextMenu(selection.CurrentSelection.OfType<DesignerItem>().ToList());
                }
            }
        }

        /// <summary>
        /// Moves every selected item, none past the page's top or left edge.
        /// </summary>
        private void move(object sender, DragDeltaEventArgs e)
        {
            DesignerCanvas canvas = Parent as DesignerCanvas;
            // Only a selected item's thumb moves items; the preview press has usually selected it
            // already.
            if (canvas != null && IsSelected)
            {
                List<DesignerItem> items = canvas.SelectionService.CurrentSelection.OfType<DesignerItem>().ToList();
                // The step is clamped so the leftmost item stops at 0: items at Left 30 and 100
                // dragged by -50 give x = Max(-30, -50) = -30, landing at 0 and 70.
                double x = Math.Max(-items.Min(item => Canvas.GetLeft(item)), e.HorizontalChange);
                double y = Math.Max(-items.Min(item => Canvas.GetTop(item)), e.VerticalChange);
                foreach (DesignerItem item in items)
                {
                    Canvas.SetLeft(item, Canvas.GetLeft(item) + x);
                    Canvas.SetTop(item, Canvas.GetTop(item) + y);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// A tag's menu: watch the selected tags, and on a register data tag copy its ranges to the
        /// selected register tags. Other items have none.
        /// </summary>
        private ContextMenu makeContextMenu(List<DesignerItem> selected)
        {
            if (dt == null && at == null)
            {
                return null;
            }
            ContextMenu menu = new ContextMenu();
            MenuItem watch = new MenuItem { Header = "Add to Watch Window" };
            watch.Click += delegate
            {
                // The list was captured at the right press; items without a tag are filtered out
                // when the menu is clicked.
                basic_settup.Instance.thisNodeManager.addToWatchWindow(selected.Where(item => item.dt != null || item.at != null).ToList<object>());
            };
            menu.Items.Add(watch);
            if (itemType == "DataTagFlag" && valType == "register")
            {
                MenuItem copyFrom = new MenuItem { Header = "Copy From" };
                copyFrom.Click += delegate
                {
                    // The dialog gets this tag and the whole selection, non-tag items included;
                    // ChangesMade is set whatever the dialog returns.
                    new CopyFromScreen(this, selected).ShowDialog();
                    GlobalVariables.ChangesMade = true;
                };
                menu.Items.Add(copyFrom);
            }
            return menu;
        }

        /// <summary>
        /// Opens the item's editor.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Stays false for comments, which mark their own changes, and for item types that have
            // no case.
            bool? changed = false;
            switch (itemType)
            {
                case "Block":
                    // OK in ParamsScreen gives the block a new input list.
                    VisualBlock block = (VisualBlock)Content;
                    List<Input> inputs = block.Inputs;
                    new ParamsScreen(this).ShowDialog();
                    // A reference comparison: a replaced list counts as a change, but a list
                    // edited in place does not.
                    changed = block.Inputs != inputs;
                    break;
                case "OffpageConnector":
                    changed = new OffpageScreen(this).ShowDialog();
                    break;
                case "DataTagFlag":
                    // A flag that has no tag yet opens nothing.
                    changed = dt != null && new DataTagPage(dt, dt.blockInput).ShowDialog() == true;
                    break;
                case "AlarmTagFlag":
                    changed = at != null && new AlarmTagPage(at, at.blockInput).ShowDialog() == true;
                    break;
                case "ParamFlag":
                    changed = new ParamFlagWindow(this).ShowDialog();
                    break;
                case "Comment":
                    editComment();
                    break;
            }
            if (changed == true)
            {
                GlobalVariables.ChangesMade = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A box takes the comment's place until it loses the keyboard, then its text goes back.
        /// </summary>
        private void editComment()
        {
            TextBlock text = (TextBlock)Content;
            TextBox box = new TextBox { Text = text.Text, AcceptsReturn = true, Width = text.Width, Height = text.Height };
            box.Loaded += delegate { box.Focus(); };
            box.LostKeyboardFocus += delegate
            {
                // Only text that differs marks the drawing changed; the original TextBlock comes
                // back either way.
                if (text.Text != box.Text)
                {
                    text.Text = box.Text;
                    GlobalVariables.ChangesMade = true;
                }
                Content = text;
            };
            Content = box;
        }
    }
}
