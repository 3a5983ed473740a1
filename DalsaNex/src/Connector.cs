using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalsaNex
{
    /// <summary>
    /// A point where connections start or end: one on each side of an item, named after its side in
    /// Themes/Generic.xaml, or the branch node ("BranchConnector") of a connection.
    /// </summary>
    public partial class Connector : Control, INotifyPropertyChanged
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(ConnectorOrientation), typeof(Connector));

        private Point lastPosition;

        public event PropertyChangedEventHandler PropertyChanged;

        static Connector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Connector), new FrameworkPropertyMetadata(typeof(Connector)));
        }

        public Connector()
        {
            Connections = new List<Connection>();
            // Moving or resizing the item moves its connectors, and their lines follow; a line routed
            // since (GetInfo) already knows the place.
            LayoutUpdated += delegate
            {
                Point position = Position;
                if (position != lastPosition)
                {
                    lastPosition = position;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Position"));
                }
            };
        }

        public ConnectorOrientation Orientation
        {
            get { return (ConnectorOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public List<Connection> Connections { get; private set; }

        /// <summary>
        /// The line whose branch node this is; null on an item's connector.
        /// </summary>
        public Connection branchConnection { get; set; }

        public bool isConnectionConnector { get; set; }

        /// <summary>
        /// Null for a branch node.
        /// </summary>
        public DesignerItem ParentDesignerItem
        {
            get
            {
                DependencyObject parent = this;
                while (parent != null && !(parent is DesignerItem))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                return (DesignerItem)parent;
            }
        }

        /// <summary>
        /// The centre in canvas coordinates, taken from the item's place and size (the connectors sit
        /// on the middle of its sides) or from the node point of the branch node's line, so it is
        /// right before the page is ever laid out.
        /// </summary>
        public Point Position
        {
            get
            {
                DesignerItem item = ParentDesignerItem;
                if (item == null)
                {
                    return branchConnection == null ? new Point() : branchConnection.ConnectorLocation + new Vector(4, 4);
                }
                double left = Canvas.GetLeft(item);
                double top = Canvas.GetTop(item);
                switch (Orientation)
                {
                    case ConnectorOrientation.Left:
                        return new Point(left, top + item.Height / 2);
                    case ConnectorOrientation.Top:
                        return new Point(left + item.Width / 2, top);
                    case ConnectorOrientation.Right:
                        return new Point(left + item.Width, top + item.Height / 2);
                    default:
                        return new Point(left + item.Width / 2, top + item.Height);
                }
            }
        }

        /// <summary>
        /// A branch node counts as an item of no size at its own position.
        /// </summary>
        internal ConnectorInfo GetInfo()
        {
            ConnectorInfo info = new ConnectorInfo();
            DesignerItem item = ParentDesignerItem;
            info.Position = lastPosition = Position;
            info.Orientation = Orientation;
            if (item != null)
            {
                info.DesignerItemLeft = Canvas.GetLeft(item);
                info.DesignerItemTop = Canvas.GetTop(item);
                info.DesignerItemSize = new Size(item.Width, item.Height);
            }
            else
            {
                info.DesignerItemLeft = info.Position.X;
                info.DesignerItemTop = info.Position.Y;
            }
            return info;
        }
    }

    public struct ConnectorInfo
    {
        public double DesignerItemLeft;
        public double DesignerItemTop;
        public Size DesignerItemSize;
        public Point Position;
        public ConnectorOrientation Orientation;
    }
}
