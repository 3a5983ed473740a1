/*
 * Keeps one page's selection as a list of ISelectable entries and sets each entry's IsSelected
 * flag whenever it enters or leaves the list. SelectItem replaces the whole selection through
 * ClearSelection and AddToSelection. GetGroupMembers collects an item and its descendants from the
 * canvas children by following ParentID.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DalsaNex
{
    /// <summary>
    /// The selected items and connections of one page.
    /// </summary>
    public class SelectionService
    {
        private DesignerCanvas designerCanvas;

        public SelectionService(DesignerCanvas canvas)
        {
            designerCanvas = canvas;
            CurrentSelection = new List<ISelectable>();
        }

        public List<ISelectable> CurrentSelection { get; private set; }

        public void SelectItem(ISelectable item)
        {
            ClearSelection();
            AddToSelection(item);
        }

        public void AddToSelection(ISelectable item)
        {
            // Nothing checks for duplicates, so an item added twice is listed twice, and
            // RemoveFromSelection then takes out only its first entry.
            item.IsSelected = true;
            CurrentSelection.Add(item);
        }

        public void RemoveFromSelection(ISelectable item)
        {
            item.IsSelected = false;
            CurrentSelection.Remove(item);
        }

        public void ClearSelection()
        {
            // The flags are reset before the list is emptied, because afterwards there would be no
            // way left to reach the items.
            CurrentSelection.ForEach(item => item.IsSelected = false);
            CurrentSelection.Clear();
        }

        /// <summary>
        /// The item and every item below it through ParentID.
        /// </summary>
        public IEnumerable GetGroupMembers(DesignerItem item)
        {
            List<DesignerItem> members = new List<DesignerItem> { item };
            // Indexing by i while the list grows lets each newly added member be searched in turn:
            // with A parent of B and B parent of C, the result is A, B, C. A foreach loop here
            // would throw when the list changed.
            for (int i = 0; i < members.Count; i++)
            {
                members.AddRange(designerCanvas.Children.OfType<DesignerItem>().Where(child => child.ParentID == members[i].ID));
            }
            return members;
        }
    }
}
