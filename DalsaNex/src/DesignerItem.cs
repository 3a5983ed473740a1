using System;
using System.Windows;
using System.Windows.Controls;

namespace DalsaNex
{
    /// <summary>
    /// One thing on a page: a block, a tag, an alarm tag, an off-page connector, a parameter flag, a
    /// comment or the title block, as itemType says. Whoever makes one sets its itemType.
    /// </summary>
    public partial class DesignerItem : ContentControl, ISelectable, IGroupable
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));

        static DesignerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));
        }

        public DesignerItem()
        {
            ID = Guid.NewGuid();
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public Guid ID { get; set; }
        public Guid ParentID { get; set; }
        public bool IsGroup { get; set; }

        public string itemType { get; set; }
        public DataTag dt { get; set; }
        public AlarmTag at { get; set; }
        public ParamFlag pF { get; set; }
        public string valType { get; set; }

        public OffPageConnector offscreenBlock { get; set; }
        public string OffPageName { get; set; }
        public bool isOffscreenSource { get; set; }
        public object offscreeninout { get; set; }

        /// <summary>
        /// Shows the tag's name, label and description, or the block's description.
        /// </summary>
        public void updateToolTip()
        {
            if (dt != null)
            {
                ToolTip = dt.Name + "\n" + dt.dataLabel + "\n" + dt.dataDescription;
            }
            else if (at != null)
            {
                ToolTip = at.Name + "\n" + at.alarmLabel + "\n" + at.dataDescription;
            }
            else if (Content is VisualBlock)
            {
                ToolTip = ((VisualBlock)Content).Description;
            }
        }

        /// <summary>
        /// A label as it stands in the Text attribute of an item's saved content: markup
        /// characters escaped, and a leading "{" kept from being read as a markup extension.
        /// </summary>
        public static string XamlLabelText(string label)
        {
            return (label.StartsWith("{") ? "{}" : "") + label.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}
