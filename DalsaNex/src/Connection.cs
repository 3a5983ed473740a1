/*
 * Draws a WPF link between two connectors on a designer canvas and keeps its routed path, end
 * anchors, labels and line pattern in step with them. Setting Source, Sink or the two extra
 * connector slots adds this object to that connector's Connections list and subscribes to its
 * PropertyChanged. A "Position" change then rebuilds the polyline through PathFinder. Assigning
 * PathGeometry recomputes anchors, angles, label points and the sliding branch-connector location,
 * and finally picks a dotted or solid stroke. Other connections can start from the templated
 * branch connector, whose place is held as a fraction of the path length. unloadConnection first
 * tears down those branch connections recursively, then detaches this link from its connectors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using BelviLia;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalsaNex
{
    /// <summary>
    /// Implements ISelectable so the canvas SelectionService can add, remove and select it.
    /// Implements INotifyPropertyChanged so template bindings follow the geometry, visibility,
    /// angle and label properties below.
    /// </summary>
    public class Connection : System.Windows.Controls.Control, ISelectable, INotifyPropertyChanged
    {

        /// <summary>
        /// Signal descriptions for the two ends. When one is present, its ValueType decides the
        /// dotted or solid pattern in UpdateConnectionPattern, with output taking precedence over
        /// input.
        /// </summary>
        private BelviLia.Input input;
        private BelviLia.Output output;
        /// <summary>
        /// Created on the first selection by ShowAdorner, only hidden on deselection, and removed
        /// from its layer in unloadConnection.
        /// </summary>
        private Adorner connectionAdorner;
        public int sourceaddNum;
        public int sinkaddNum;
        /// <summary>
        /// Both constructors assign a fresh Guid. The setter lets a stored identifier replace it.
        /// </summary>
        public Guid ID
        {
            get {return id; }
            set {id = value; }
        }

        /// <summary>
        /// Ignores null and unchanged values and raises no change notification. This differs from
        /// OutputShortName, which is what bindings observe.
        /// </summary>
        public string OutputName
        {
            get { return outputName; }
            set
            {
                if ((outputName != value) && (value != null))
                {
                    outputName = value;
                }
            }
        }

        /// <summary>
        /// The output short name.
        /// </summary>
        public string OutputShortName
        {
            get { return outputshortName; }
            set
            {
                if ((outputshortName != value) && (value != null))
                {
                    outputshortName = value;
                }

                // Notification fires even when the value was null or unchanged, so bindings
                // refresh on every assignment. This includes the "" written by
                // setBranchOriginGraphic.
                OnPropertyChanged("OutputShortName");
            }
        }

        /// <summary>
        /// Unlike the name properties, this accepts null and notifies only on a real change.
        /// Nothing in this class assigns it.
        /// </summary>
        public string LiveValue
        {
            get { return _liveValue; }
            set
            {
                if (value != _liveValue)
                {
                    _liveValue = value;
                    OnPropertyChanged("LiveValue");
                }
            }
        }

        /// <summary>
        /// Same rules as OutputName: null and equal values are ignored, and no notification is
        /// raised.
        /// </summary>
        public string InputName
        {
            get { return inputName; }
            set
            {
                if ((inputName != value) && (value != null))
                {
                    inputName = value;
                }
            }
        }

        /// <summary>
        /// The input short name.
        /// </summary>
        public string InputShortName
        {
            get { return inputshortName; }
            set
            {
                if ((inputshortName != value) && (value != null))
                {
                    inputshortName = value;
                }

                // Raised unconditionally, matching OutputShortName, so a repeated assignment still
                // refreshes the bound label.
                OnPropertyChanged("InputShortName");
            }
        }

        /// <summary>
        /// A non-null, different Output copies its Name and shortName into the label properties and
        /// re-evaluates the line pattern. Null is ignored, so an Output cannot be cleared through
        /// this setter.
        /// </summary>
        public Output Output
        {
            get { return output; }
            set
            {
                if ((output != value) && (value != null))
                {
                    output = value;

                    OutputName = value.Name;

                    OutputShortName = value.shortName;

                    // UpdateConnectionPattern tests Output before anything else, so once an Output
                    // is set it alone decides dotted versus solid.
                    UpdateConnectionPattern();
                }
            }
        }

        /// <summary>
        /// Mirrors Output. The pattern follows this Input only while Output is still null.
        /// </summary>
        public Input Input
        {
            get { return input; }
            set
            {
                if ((input != value) && (value != null))
                {
                    input = value;

                    InputName = value.Name;

                    InputShortName = value.shortName;

                    UpdateConnectionPattern();
                }
            }
        }

        /// <summary>
        /// Gets/sets the source connector for this connection.
        /// </summary>
        public Connector Source
        {
            get { return source; }
            // Moves this connection from the old connector's Connections list and PropertyChanged
            // subscription to the new one's. Position changes on whichever connector is current
            // then reach OnConnectorPositionChanged.
            set
            {
                if (source != value)
                {
                    if (source != null)
                    {
                        // A freshly created delegate still unsubscribes the earlier one, because
                        // delegate equality compares target and method.
                        source.PropertyChanged -= new PropertyChangedEventHandler(OnConnectorPositionChanged);
                        source.Connections.Remove(this);
                    }

                    source = value;

                    if (source != null)
                    {
                        source.Connections.Add(this);
                        source.PropertyChanged += new PropertyChangedEventHandler(OnConnectorPositionChanged);
                    }

                    // If the connector sits on a designer item, the route is rebuilt only when
                    // that item's canvas is not Openning, and the cast expects the item's Parent
                    // to be a DesignerCanvas. Null or item-less connectors, such as a branch
                    // connector, go straight to UpdatePathGeometry, which does nothing until both
                    // Source and Sink exist.
                    if ((Source != null) && (Source.ParentDesignerItem != null))
                    {
                        var canvas = (DesignerCanvas)Source.ParentDesignerItem.Parent;
                        if (!canvas.Openning)
                        {
                            UpdatePathGeometry();
                        }
                    }
                    else
                    {
                        UpdatePathGeometry();
                    }

                }
            }
        }

        public Connector ConnectionSource1
        {
            get { return connectionsource1; }
            // Same wiring as Source for an extra connector slot. The slot gains membership and
            // position updates, but UpdatePathGeometry routes only between Source and Sink.
            set
            {
                if (connectionsource1 != value)
                {
                    if (connectionsource1 != null)
                    {
                        connectionsource1.PropertyChanged -= new PropertyChangedEventHandler(OnConnectorPositionChanged);
                        connectionsource1.Connections.Remove(this);
                    }

                    connectionsource1 = value;

                    if (connectionsource1 != null)
                    {
                        connectionsource1.Connections.Add(this);
                        connectionsource1.PropertyChanged += new PropertyChangedEventHandler(OnConnectorPositionChanged);
                    }

                    // Same Openning guard as Source, so a canvas being opened does not reroute
                    // while connectors are still being attached.
                    if ((ConnectionSource1 != null) && (ConnectionSource1.ParentDesignerItem != null))
                    {
                        var canvas = (DesignerCanvas)ConnectionSource1.ParentDesignerItem.Parent;
                        if (!canvas.Openning)
                        {
                            UpdatePathGeometry();
                        }
                    }
                    else
                    {
                        UpdatePathGeometry();
                    }

                }
            }
        }

        /// <summary>
        /// Gets/sets the sink connector for this connection.
        /// </summary>
        public Connector Sink
        {
            get { return sink; }




            // Same detach-then-attach sequence as Source. In the connector constructor Sink is
            // assigned second, so this setter produces the first geometry.
            set
            {
                if (sink != value)
                {
                    if (sink != null)
                    {
                        sink.PropertyChanged -= new PropertyChangedEventHandler(OnConnectorPositionChanged);
                        sink.Connections.Remove(this);
                    }

                    sink = value;

                    if (sink != null)
                    {
                        sink.Connections.Add(this);
                        sink.PropertyChanged += new PropertyChangedEventHandler(OnConnectorPositionChanged);
                    }

                    // The geometry rebuild is skipped while the sink item's canvas is Openning. It
                    // runs directly when the connector has no parent item.
                    if ((Sink != null) && (Sink.ParentDesignerItem != null))
                    {
                        var canvas = (DesignerCanvas)Sink.ParentDesignerItem.Parent;
                        if (!canvas.Openning)
                        {
                            UpdatePathGeometry();
                        }
                    }
                    else
                    {
                        UpdatePathGeometry();
                    }
                }
            }
        }

        public Connector ConnectionSink1
        {
            get { return connectionsink1; }
            // Sink-side counterpart of ConnectionSource1. It registers membership and reroutes on
            // position changes without taking part in the route.
            set
            {
                if (connectionsink1 != value)
                {
                    if (connectionsink1 != null)
                    {
                        connectionsink1.PropertyChanged -= new PropertyChangedEventHandler(OnConnectorPositionChanged);
                        connectionsink1.Connections.Remove(this);
                    }

                    connectionsink1 = value;

                    if (connectionsink1 != null)
                    {
                        connectionsink1.Connections.Add(this);
                        connectionsink1.PropertyChanged += new PropertyChangedEventHandler(OnConnectorPositionChanged);
                    }

                    if ((ConnectionSink1 != null) && (ConnectionSink1.ParentDesignerItem != null))
                    {
                        var canvas = (DesignerCanvas)ConnectionSink1.ParentDesignerItem.Parent;
                        if (!canvas.Openning)
                        {
                            UpdatePathGeometry();
                        }
                    }
                    else
                    {
                        UpdatePathGeometry();
                    }

                }
            }
        }

        /// <summary>
        /// Gets the geometry of the connection's path.
        /// </summary>
        public PathGeometry PathGeometry
        {
            get { return pathGeometry; }
            // Every new geometry instance triggers UpdateAnchorPosition before bindings are
            // notified. UpdatePathGeometry always assigns a new instance, so anchors, labels and
            // the pattern refresh on each reroute.
            set
            {
                if (pathGeometry != value)
                {
                    pathGeometry = value;

                    UpdateAnchorPosition();

                    OnPropertyChanged("PathGeometry");
                }
            }
        }

        /// <summary>
        /// Point where the source end symbol is drawn, pushed back from the path start. The Point
        /// constructor sets it directly instead.
        /// </summary>
        public Point AnchorPositionSource
        {
            get { return anchorPositionSource; }
            set
            {
                if (anchorPositionSource != value)
                {
                    anchorPositionSource = value;

                    OnPropertyChanged("AnchorPositionSource");
                }
            }
        }

        /// <summary>
        /// Position of the branch connector along the path, as a share of its length. It starts at
        /// 0.5, the midpoint.
        /// </summary>
        public double ConnectorLocationFraction
        {
            get => connectorLocationFraction;
            set
            {
                // Exactly 0 or 1 is discarded and the previous fraction kept, so the branch
                // connector stays off both ends. Any other value is stored as given.
                if(connectorLocationFraction != value && value!=0 && value!=1)
                {
                    connectorLocationFraction = value;
                }
            }
        }

        /// <summary>
        /// Branch-connector decorator point: the path point at ConnectorLocationFraction, shifted
        /// by -4 on each axis.
        /// </summary>
        public Point ConnectorLocation
        {
            get { return connectorLocation; }
            set
            {
                if (connectorLocation != value)
                {
                    connectorLocation = value;

                    OnPropertyChanged("ConnectorLocation");
                }
            }
        }

        /// <summary>
        /// Same -4 shift, applied to the point at half the path length regardless of
        /// ConnectorLocationFraction.
        /// </summary>
        public Point MidpointConnectorLocation
        {
            get { return midpointConnectorLocation; }
            set
            {
                if (midpointConnectorLocation != value)
                {
                    midpointConnectorLocation = value;

                    OnPropertyChanged("MidpointConnectorLocation");
                }
            }
        }

        /// <summary>
        /// Angle in degrees pointing out of the path start, opposite to the start tangent. It is
        /// derived in UpdateAnchorPosition.
        /// </summary>
        public double AnchorAngleSource
        {
            get { return anchorAngleSource; }
            set
            {
                if (anchorAngleSource != value)
                {
                    anchorAngleSource = value;
                    OnPropertyChanged("AnchorAngleSource");
                }
            }
        }

        /// <summary>
        /// Point where the sink end symbol sits, pushed 7 units past the path end along its
        /// tangent.
        /// </summary>
        public Point AnchorPositionSink
        {
            get { return anchorPositionSink; }
            set
            {
                if (anchorPositionSink != value)
                {
                    anchorPositionSink = value;
                    OnPropertyChanged("AnchorPositionSink");
                }
            }
        }

        /// <summary>
        /// Angle in degrees of the tangent at the path end, so a sink arrow points along the travel
        /// direction.
        /// </summary>
        public double AnchorAngleSink
        {
            get { return anchorAngleSink; }
            set
            {
                if (anchorAngleSink != value)
                {
                    anchorAngleSink = value;
                    OnPropertyChanged("AnchorAngleSink");
                }
            }
        }

        /// <summary>
        /// Default None. setBranchOriginGraphic switches it to CircleIndicator when the source is a
        /// branch connector.
        /// </summary>
        public ArrowSymbol SourceArrowSymbol
        {
            get { return sourceArrowSymbol; }
            set
            {
                if (sourceArrowSymbol != value)
                {
                    sourceArrowSymbol = value;
                    OnPropertyChanged("SourceArrowSymbol");
                }
            }
        }

        public ArrowSymbol SinkArrowSymbol
        {
            get { return sinkArrowSymbol; }
            set
            {
                if (sinkArrowSymbol != value)
                {
                    sinkArrowSymbol = value;
                    OnPropertyChanged("SinkArrowSymbol");
                }
            }
        }

        /// <summary>
        /// Source-end label point, placed 5 units left of the source anchor.
        /// </summary>
        public Point LabelPosition1
        {
            get { return labelPosition1; }
            set
            {
                if (labelPosition1 != value)
                {
                    labelPosition1 = value;
                    OnPropertyChanged("LabelPosition1");
                }
            }
        }

        /// <summary>
        /// Sink-end label point, whose offset from the sink anchor depends on SinkAngle.
        /// </summary>
        public Point LabelPosition2
        {
            get { return labelPosition2; }
            set
            {
                if (labelPosition2 != value)
                {
                    labelPosition2 = value;
                    OnPropertyChanged("LabelPosition2");
                }
            }
        }

        /// <summary>
        /// Source label rotation from UpdateLabelAngles: 0 for Left/Right, -90 for Top, 90 for
        /// Bottom.
        /// </summary>
        public int SourceAngle
        {
            get { return _sourceAngle; }
            set
            {
                if (_sourceAngle != value)
                {
                    _sourceAngle = value;
                    OnPropertyChanged("SourceAngle");
                }
            }
        }

        /// <summary>
        /// Sink label rotation, with the opposite sign mapping to SourceAngle: Top gives 90 and
        /// Bottom gives -90.
        /// </summary>
        public int SinkAngle
        {
            get { return _sinkAngle; }
            set
            {
                if (_sinkAngle != value)
                {
                    _sinkAngle = value;
                    OnPropertyChanged("SinkAngle");
                }
            }
        }

        /// <summary>
        /// Set together with PathVisibility as a complementary pair. Dotted is visible for "Bit"
        /// signals, and the solid path is visible otherwise.
        /// </summary>
        public Visibility DottedPathVisibility
        {
            get { return _dottedPathVisibility; }
            set
            {
                if (_dottedPathVisibility != value)
                {
                    _dottedPathVisibility = value;
                    OnPropertyChanged("DottedPathVisibility");
                }
            }
        }

        public Visibility PathVisibility
        {
            get { return _pathVisibility; }
            set
            {
                if (_pathVisibility != value)
                {
                    _pathVisibility = value;
                    OnPropertyChanged("PathVisibility");
                }
            }
        }

        /// <summary>
        /// Bindable dash pattern. This class only stores and announces it.
        /// </summary>
        public DoubleCollection StrokeDashArray
        {
            get { return strokeDashArray; }
            set
            {
                if (strokeDashArray != value)
                {
                    strokeDashArray = value;
                    OnPropertyChanged("StrokeDashArray");
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            // Notifies first, then shows or hides the adorner. Showing builds the adorner on first
            // use.
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                    if (isSelected)
                    {
                        ShowAdorner();
                    }
                    else
                    {
                        HideAdorner();
                    }
                }
            }
        }

        /// <summary>
        /// Names start as "" rather than null, and their setters refuse null, so label bindings
        /// never receive null.
        /// </summary>
        private string inputName = "";
        private string outputName = "";
        private string outputshortName = "";
        private string inputshortName = "";
        private Guid id;
        private String _liveValue;
        /// <summary>
        /// Canvas-relative point of the last left press. OnMouseMove clears it whenever the left
        /// button is up.
        /// </summary>
        private Point? dragStartPoint = null;
        /// <summary>
        /// source and sink define the routed path. connectionsource1 and connectionsink1 only carry
        /// list membership and position handlers.
        /// </summary>
        private Connector source, connectionsource1, sink, connectionsink1;
        private PathGeometry pathGeometry;
        private Point anchorPositionSource;
        /// <summary>
        /// Sum of the polyline leg lengths, written by findPathGeometryLength after each reroute.
        /// OnMouseMove divides by it to get ConnectorLocationFraction.
        /// </summary>
        private double pathGeomLength;
        private double connectorLocationFraction = 0.5;
        private Point connectorLocation;
        private Point midpointConnectorLocation;
        private double anchorAngleSource;
        private Point anchorPositionSink;
        private double anchorAngleSink;
        private ArrowSymbol sourceArrowSymbol = ArrowSymbol.None;
        /// <summary>
        /// The sink end shows an arrow by default. Writing this public field directly bypasses the
        /// SinkArrowSymbol notification.
        /// </summary>
        public ArrowSymbol sinkArrowSymbol = ArrowSymbol.Arrow;
        private Point labelPosition1;
        private Point labelPosition2;
        private int _sourceAngle;
        private int _sinkAngle;
        private Visibility _dottedPathVisibility;
        private Visibility _pathVisibility;
        private DoubleCollection strokeDashArray;
        private bool isSelected;
        public event PropertyChangedEventHandler PropertyChanged;

        static Connection()
        {
            // Makes WPF look up the default style by the Connection type, so its themed template,
            // including PART_ConnectorDec, is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Connection), new FrameworkPropertyMetadata(typeof(Connection)));
        }

        /// <summary>
        /// Initializes connections between two connectors.
        /// </summary>
        /// <param name="source">Source connector.</param>
        /// <param name="sink">Sink connector.</param>
        public Connection(Connector source, Connector sink)
        {
            // A new identity is created before any connector is attached.
            ID = Guid.NewGuid();

            // Source is assigned before Sink, so UpdatePathGeometry only succeeds at the Sink
            // assignment, when both ends exist.
            Source = source;
            Sink = sink;
            // The context menu is built after Sink is set, because makeContextMenu reads
            // Sink.ParentDesignerItem and its canvas.
            this.ContextMenu = makeContextMenu();
        }

        /// <summary>
        /// Inicializes a connection without known endpoints.
        /// </summary>
        /// <param name="source">Anchorpoint for source.</param>
        /// <param name="sink">Anchorpoint for sink.</param>
        public Connection(Point source, Point sink)
        {
            // No connectors are attached and no context menu is built. Only the two anchors are
            // set, and PathGeometry stays null.
            ID = Guid.NewGuid();

            AnchorPositionSource = source;
            AnchorPositionSink = sink;
        }

        private ContextMenu makeContextMenu()
        {
            // A single "Delete" entry carries ApplicationCommands.Delete. Its CommandTarget is the
            // sink item's canvas, so the command is routed there rather than to this connection.
            // This needs Sink, its ParentDesignerItem and a DesignerCanvas parent.
            ContextMenu context = new ContextMenu();
            MenuItem deleteConnectionOption = new MenuItem();
            context.Items.Add(deleteConnectionOption);

            deleteConnectionOption.Header = "Delete";
            deleteConnectionOption.Command = ApplicationCommands.Delete;
            DesignerItem parentItem = Sink.ParentDesignerItem;
            DesignerCanvas parentCanvas = (DesignerCanvas)parentItem.Parent;
            deleteConnectionOption.CommandTarget = parentCanvas;
            return context;
        }

        /// <summary>
        /// When the template is applied, its branch connector is bound to this connection.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Runs after the Connection template is applied, so the PART_ConnectorDec decorator
            // can be found by name.
            base.OnApplyTemplate();

            Control ctrl;

            // ApplyTemplate on the decorator is forced so its own template parts exist before the
            // inner FindName looks up BranchConnector.
            ctrl = Template.FindName("PART_ConnectorDec", this) as Control;
            ctrl.ApplyTemplate();

            Connector bcon = ctrl.Template.FindName("BranchConnector", ctrl) as Connector;
            // Marks the branch connector as owned by a connection and points it back here.
            // Connections starting from it reach this parent through Source.branchConnection.
            bcon.isConnectionConnector = true;
            bcon.branchConnection = this;
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the DesignerItem control.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // The press is recorded and marked handled only when the direct visual parent is a
            // DesignerCanvas.
            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (designer != null)
            {
                dragStartPoint = new Point?(e.GetPosition(designer));
                e.Handled = true;
            }

        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            // Runs on every mouse move over the connection. A free branch connector slides along
            // the path under the cursor. One with branches attached moves only while the middle
            // button is held over it.
            base.OnMouseMove(e);

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragStartPoint = null;
            }

            Control ctrl;
            Connector BranchConnector;  ///The floating connector that connections "branch" off of

            // Repeats the template lookup on each move to find the branch connector.
            ctrl = Template.FindName("PART_ConnectorDec", this) as Control;
            ctrl.ApplyTemplate();

            BranchConnector = ctrl.Template.FindName("BranchConnector", ctrl) as Connector;

            // With nothing branching off it, the connector follows the cursor. For example, a
            // cursor matched 50 units along a 200-unit path gives a fraction of 0.25.
            if (BranchConnector.Connections.Count == 0)
            { 
                //Manage moving the node around a circuit connection
                DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;

                ConnectorLocationFraction = findLengthUpToPoint(e.GetPosition(designer))/pathGeomLength;

                // Called directly because the geometry itself is unchanged, so the PathGeometry
                // setter would not run again.
                UpdateAnchorPosition();
                designer.setConnectionConnectorDecoratorTemplate(this);

            }
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                if (BranchConnector.IsMouseOver == true)
                {
                    if (BranchConnector.Connections.Count != 0)
                    {
                        DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;

                        // Same fraction calculation as the free case, allowed only while
                        // middle-dragging a branch connector that already has connections.
                        ConnectorLocationFraction = findLengthUpToPoint(e.GetPosition(designer)) / pathGeomLength;

                        UpdateAnchorPosition();
                        designer.setConnectionConnectorDecoratorTemplate(this);
                        if (BranchConnector.Connections.Count != 0)
                        {
                            // Only the first branch connection, and its sink position, decides the
                            // new orientation.
                            Connection parentConnection = BranchConnector.Connections[0];
                            Connector parentSink = parentConnection.Sink;
                            // When horizontal distance dominates, the connector faces Right if the
                            // cursor is left of the sink and Left if it is right. When vertical
                            // distance dominates, it faces Bottom if the cursor is above and Top
                            // if below. For cursor (100,50) and sink (200,60), dx=100 beats dy=10
                            // and the cursor is left, so the result is Right. Equal distances
                            // change nothing.
                            if (e.GetPosition(this).X < parentConnection.Sink.Position.X)
                            {
                                if (Math.Abs(parentSink.Position.X - e.GetPosition(this).X) > Math.Abs(parentConnection.Sink.Position.Y - e.GetPosition(this).Y))
                                {
                                    BranchConnector.Orientation = ConnectorOrientation.Right;
                                }
                            }
                            if (e.GetPosition(this).X > parentConnection.Sink.Position.X)
                            {
                                if (Math.Abs(parentSink.Position.X - e.GetPosition(this).X) > Math.Abs(parentConnection.Sink.Position.Y - e.GetPosition(this).Y))
                                {
                                    BranchConnector.Orientation = ConnectorOrientation.Left;
                                }
                            }
                            if (e.GetPosition(this).Y < parentConnection.Sink.Position.Y)
                            {
                                if (Math.Abs(parentSink.Position.X - e.GetPosition(this).X) < Math.Abs(parentConnection.Sink.Position.Y - e.GetPosition(this).Y))
                                {
                                    BranchConnector.Orientation = ConnectorOrientation.Bottom;
                                }
                            }
                            if (e.GetPosition(this).Y > parentConnection.Sink.Position.Y)
                            {
                                if (Math.Abs(parentSink.Position.X - e.GetPosition(this).X) < Math.Abs(parentConnection.Sink.Position.Y - e.GetPosition(this).Y))
                                {
                                    BranchConnector.Orientation = ConnectorOrientation.Top;
                                }
                            }
                        }
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Connection is selected on left mouse button down.
        /// If Control is pressed, adds conneciton to selection.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Ctrl or Shift toggles this connection in the selection. A plain click on an
            // unselected connection makes it the only selection. A plain click on an already
            // selected one leaves a group selection intact.
            base.OnMouseDown(e);

            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (designer != null)
            {
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
                {
                    if (IsSelected)
                    {
                        designer.SelectionService.RemoveFromSelection(this);
                    }
                    else
                    {
                        designer.SelectionService.AddToSelection(this);
                    }
                }
                else if (!IsSelected)
                {
                    designer.SelectionService.SelectItem(this);
                }
            }
            // Left unhandled so the press keeps routing to ancestor elements.
            e.Handled = false;
        }

        /// <summary>
        /// Updates the connection when one of the connectors position has changed.
        /// </summary>
        /// <param name="sender">Source connector.</param>
        /// <param name="e">Ignored property changed event args.</param>
        private void OnConnectorPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Position" notifications trigger a reroute. All other connector property
            // changes are ignored.
            if (e.PropertyName.Equals("Position"))
            {
                UpdatePathGeometry();
            }
        }

        /// <summary>
        /// Public reroute entry point. Unlike the connector setters it skips the Openning check,
        /// and it still does nothing unless Source and Sink are both set.
        /// </summary>
        public void forceGeometryUpdate()
        {
            UpdatePathGeometry();
        }

        private double findLengthUpToPoint(Point target)
        {
            // Walks the polyline points, stepping along each horizontal or vertical leg in 5-unit
            // increments until a step is within 5 units of the target on both axes. It returns the
            // distance travelled to that step. For a leg (0,0) to (0,100) and target (2,33), steps
            // 0 through 25 miss, step 30 matches, and the result is 30.
            bool foundTarget = false;
            double lengthUpToTarget = 0;

            for (int i = 0; i < this.PathGeometry.Figures.Count && !foundTarget; i++)
            {
                for (int j = 0; j < this.PathGeometry.Figures[i].Segments.Count && !foundTarget; j++)
                {
                    Point previous = this.PathGeometry.Figures[i].StartPoint;
                    // The cast matches the single PolyLineSegment per figure that
                    // UpdatePathGeometry builds.
                    PolyLineSegment segment = this.PathGeometry.Figures[i].Segments[j] as PolyLineSegment;
                    for (int k = 0; k < segment.Points.Count && !foundTarget; k++)
                    {
                        Point current = segment.Points[k];
                        double xstep = previous.X;
                        double ystep = previous.Y;

                        // Exact coordinate equality identifies vertical and horizontal legs.
                        // Sloped legs are not stepped and add their full length.
                        if (xstep == current.X && !foundTarget)//moving vertically
                        {
                            if (ystep < current.Y)
                            {
                                while (ystep < current.Y && !foundTarget)
                                {
                                    if (Math.Abs(target.Y - ystep) < 5 && Math.Abs(target.X - xstep) < 5)
                                    {
                                        foundTarget = true;
                                        break;
                                    }
                                    else
                                    {
                                        ystep += 5;
                                    }
                                }
                            }
                            else if (ystep > current.Y && !foundTarget)
                            {
                                while (ystep > current.Y && !foundTarget)
                                {
                                    if (Math.Abs(target.Y - ystep) < 5 && Math.Abs(target.X - xstep) < 5)
                                    {
                                        foundTarget = true;
                                        break;
                                    }
                                    else
                                    {
                                        ystep -= 5;
                                    }
                                }
                            }
                        }
                        else if (ystep == current.Y && !foundTarget)
                        {
                            if (xstep < current.X)//moving "right"
                            {
                                while (xstep < current.X && !foundTarget)
                                {
                                    if (Math.Abs(target.X - xstep) < 5 && Math.Abs(target.Y - ystep) < 5)
                                    {
                                        foundTarget = true;
                                        break;
                                    }
                                    else
                                    {
                                        xstep += 5;
                                    }
                                }
                            }
                            else if (xstep > current.X && !foundTarget)//moving "left"
                            {
                                while (xstep > current.X && !foundTarget)
                                {
                                    if (Math.Abs(target.X - xstep) < 5 && Math.Abs(target.Y - ystep) < 5)
                                    {
                                        foundTarget = true;
                                        break;
                                    }
                                    else
                                    {
                                        xstep -= 5;
                                    }
                                }
                            }
                        }

                        // On a match, only the part of the current leg up to the matched step is
                        // counted. Without a match the whole leg is added, so an unmatched target
                        // yields the full length and a fraction of 1, which the
                        // ConnectorLocationFraction setter rejects.
                        if (foundTarget)
                        {
                            lengthUpToTarget += Math.Sqrt(Math.Pow((Math.Abs(previous.X - xstep)), 2) + Math.Pow((Math.Abs(previous.Y - ystep)), 2));
                        }
                        else
                        {
                            lengthUpToTarget += Math.Sqrt(Math.Pow((Math.Abs(previous.X - current.X)), 2) + Math.Pow((Math.Abs(previous.Y - current.Y)), 2));

                        }
                        previous = segment.Points[k];
                    }
                }
            }
            return lengthUpToTarget;
        }

        private void findPathGeometryLength()
        {
            // Sums the Euclidean length of every polyline leg. For example, (0,0) to (0,30) to
            // (40,30) gives 30+40=70.
            double length = 0;
            for (int i = 0; i < this.PathGeometry.Figures.Count; i++)
            {
                for (int j = 0; j < this.PathGeometry.Figures[i].Segments.Count; j++)
                {
                    Point previous = this.PathGeometry.Figures[i].StartPoint;
                    PolyLineSegment segment = this.PathGeometry.Figures[i].Segments[j] as PolyLineSegment;
                    for (int k = 0; k < segment.Points.Count; k++)
                    {
                        Point current = segment.Points[k];
                        length += Math.Sqrt(Math.Pow((Math.Abs(previous.X - current.X)), 2) + Math.Pow((Math.Abs(previous.Y - current.Y)), 2));
                        previous = segment.Points[k];
                    }
                }
            }
            pathGeomLength = length;
        }


        /// <summary>
        /// Updates the geometry of the connection path.
        /// </summary>
        private void UpdatePathGeometry()
        {
            // Without both connectors the previous geometry is kept unchanged.
            if ((Source != null) && (Sink != null))
            {

                PathGeometry geometry = new PathGeometry();

                // PathFinder turns both connectors' info into the ordered list of route points.
                List<Point> points = PathFinder.GetConnectionLine(Source.GetInfo(), Sink.GetInfo(), true);

                // An empty route leaves the current geometry and length untouched.
                if (points.Count > 0)
                {
                    PathFigure figure = new PathFigure();

                    // The first point becomes the figure start and is removed from the list, so
                    // the polyline holds only the following points.
                    figure.StartPoint = points[0];
                    points.Remove(points[0]);
                    figure.Segments.Add(new PolyLineSegment(points, true));

                    geometry.Figures.Add(figure);
                    // This assignment runs UpdateAnchorPosition through the setter before
                    // findPathGeometryLength, so pathGeomLength holds the new route's length only
                    // after that call returns.
                    PathGeometry = geometry;
                    findPathGeometryLength();
                }
            }
        }

        private void UpdateAnchorPosition()
        {
            // Each GetPointAtFractionLength call yields a point and its unit tangent, at the
            // start, end, midpoint and ConnectorLocationFraction. PathGeometry must already be
            // set.
            Point p0, p1;
            this.PathGeometry.GetPointAtFractionLength(0, out p0, out p1);

            Point p2, p3;
            this.PathGeometry.GetPointAtFractionLength(1, out p2, out p3);

            Point p4, p5; ///points at middle of line
            this.PathGeometry.GetPointAtFractionLength(.5, out p4, out p5);

            Point p6, p7; ///point based on percentage user can determine
            pathGeometry.GetPointAtFractionLength(ConnectorLocationFraction, out p6, out p7);

            // The source angle uses the reversed start tangent, and the sink angle uses the end
            // tangent, both in degrees. A start tangent of (0,1) gives atan2(-1,-0), which is -90.
            AnchorAngleSource = Math.Atan2(-p1.Y, -p1.X) * (180 / Math.PI);
            AnchorAngleSink = Math.Atan2(p3.Y, p3.X) * (180 / Math.PI);

            // Anchors are pushed outward along the tangents, 6 units before the start and 7 units
            // past the end. A start at (10,20) with tangent (1,0) becomes (4,20).
            p0.Offset(-p1.X * 6, -p1.Y * 6);
            p2.Offset(p3.X * 7, p3.Y * 7);

            AnchorPositionSource = p0;
            AnchorPositionSink = p2;
            // Needs both Source and Sink, because their orientations set the label angles used
            // next.
            UpdateLabelAngles();

            // Both branches give the same result, so the source label sits 5 units left of the
            // anchor for every SourceAngle.
            if (this.SourceAngle == 0)
            {
                this.LabelPosition1 = new Point(p0.X - 5, p0.Y);
            }
            else
            {
                this.LabelPosition1 = new Point(p0.X - 5, p0.Y);
            }
            
            // Sink label offsets: angle 0 puts it 20 left; 90 puts it 5 right and 10 down; any
            // other angle puts it 5 left and 10 up.
            if (this.SinkAngle == 0)
            {
                this.LabelPosition2 = new Point(p2.X - 20, p2.Y);
            }
            else if (this.SinkAngle == 90)
            {
                this.LabelPosition2 = new Point(p2.X + 5, p2.Y + 10);
            }
            else
            {
                this.LabelPosition2 = new Point(p2.X - 5, p2.Y - 10);
            }
            // Both decorator points are shifted by -4 on each axis from their sampled path points.
            MidpointConnectorLocation = new Point(p4.X - 4, p4.Y - 4);
            ConnectorLocation = new Point(p6.X - 4, p6.Y - 4);


            // The line pattern is re-evaluated on every anchor update, so a type change reached
            // through connected items shows up at the next reroute.
            UpdateConnectionPattern();

        }

        private void UpdateConnectionPattern()
        {
            // Picks dotted for "Bit" signals, otherwise solid, from the nearest typed source. The
            // order is Output, then Input, then the source item, then the sink item, and finally
            // ancestor connections reached through branchConnection. A case that matches nothing
            // keeps the previous visibility.
            if (Output != null)
            {
                if (output.ValueType == "Bit")
                {
                    DottedPathVisibility = Visibility.Visible;
                    PathVisibility = Visibility.Hidden;
                }
                else
                {
                    DottedPathVisibility = Visibility.Hidden;
                    PathVisibility = Visibility.Visible;
                }
            }
            else if ((Input != null) && (Output == null))
            {
                if (input.ValueType == "Bit")
                {
                    DottedPathVisibility = Visibility.Visible;
                    PathVisibility = Visibility.Hidden;
                }
                else
                {
                    DottedPathVisibility = Visibility.Hidden;
                    PathVisibility = Visibility.Visible;
                }

            } 
            else if((Output == null) && (Input == null) && (Source.ParentDesignerItem != null))
            {
                if (Source.ParentDesignerItem.itemType == "DataTagFlag")
                {
                    // A DataTagFlag without a data tag falls back to a solid line.
                    if (Source.ParentDesignerItem.dt != null)
                    {
                        if (Source.ParentDesignerItem.dt.valueType == "Bit")
                        {
                            DottedPathVisibility = Visibility.Visible;
                            PathVisibility = Visibility.Hidden;
                        }
                        else
                        {
                            DottedPathVisibility = Visibility.Hidden;
                            PathVisibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        DottedPathVisibility = Visibility.Hidden;
                        PathVisibility = Visibility.Visible;
                    }
                }
                if (Source.ParentDesignerItem.itemType == "OffpageConnector")
                {

                    // An offscreen block with no SourceBlock leaves the pattern unchanged. An
                    // OffpageConnector with no block at all draws solid.
                    if (Source.ParentDesignerItem.offscreenBlock != null)
                    {
                        if ((Source.ParentDesignerItem.offscreenBlock.SourceBlock != null))
                        {
                            if (Source.ParentDesignerItem.offscreenBlock.SourceBlock.valType == "Bit")
                            {
                                DottedPathVisibility = Visibility.Visible;
                                PathVisibility = Visibility.Hidden;
                            }
                            else
                            {
                                DottedPathVisibility = Visibility.Hidden;
                                PathVisibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        DottedPathVisibility = Visibility.Hidden;
                        PathVisibility = Visibility.Visible;
                    }
                }
            }
            else if ((Output == null) && (Input == null) && (Sink.ParentDesignerItem != null))
            {
                if (Sink.ParentDesignerItem.itemType == "DataTagFlag")
                {
                    if (Sink.ParentDesignerItem.dt != null)
                    {
                        if (Sink.ParentDesignerItem.dt.valueType == "Bit")
                        {
                            DottedPathVisibility = Visibility.Visible;
                            PathVisibility = Visibility.Hidden;
                        }
                        else
                        {
                            DottedPathVisibility = Visibility.Hidden;
                            PathVisibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        DottedPathVisibility = Visibility.Hidden;
                        PathVisibility = Visibility.Visible;
                    }
                }
                // An AlarmTagFlag sink is always drawn dotted, whatever the signal.
                if(Sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                {
                    DottedPathVisibility = Visibility.Visible;
                    PathVisibility = Visibility.Hidden;
                }
                if (Sink.ParentDesignerItem.itemType == "OffpageConnector")
                {
                    // Climbs parent connections through branchConnection until one whose source
                    // sits on an item, or whose source has no further parent. That connection's
                    // Output, cast to MIRINIAItem, then decides the pattern. The do-while always
                    // takes at least one step.
                    Connection tempCon = Source.branchConnection;
                    if (tempCon.Source.ParentDesignerItem == null)
                    {
                        do
                        {
                            tempCon = tempCon.Source.branchConnection;
                        }
                        while (tempCon.Source.ParentDesignerItem == null && tempCon.Source.branchConnection != null);
                    }
                    if (tempCon.Output != null)
                    {
                        if (((MIRINIAItem)tempCon.Output).valType == "Bit")
                        {
                            DottedPathVisibility = Visibility.Visible;
                            PathVisibility = Visibility.Hidden;
                        }
                        else
                        {
                            DottedPathVisibility = Visibility.Hidden;
                            PathVisibility = Visibility.Visible;
                        }
                    }
                }

            }
            else
            {
                // Reached when both ends lack designer items, such as a branch-to-branch link. The
                // walk climbs branchConnection until an ancestor's source sits on an item, then
                // applies the source-side rules to that ancestor.
                Connection tempCon = Source.branchConnection;
                if (tempCon.Source.ParentDesignerItem == null && tempCon.Source.branchConnection != null)
                {
                    do
                    {
                        tempCon = tempCon.Source.branchConnection;
                    } while (tempCon.Source.ParentDesignerItem == null);
                }
                if (tempCon.Source.ParentDesignerItem.itemType == "DataTagFlag")
                {
                    if (tempCon.Source.ParentDesignerItem.dt != null)
                    {
                        if (tempCon.Source.ParentDesignerItem.dt.valueType == "Bit")
                        {
                            DottedPathVisibility = Visibility.Visible;
                            PathVisibility = Visibility.Hidden;
                        }
                        else
                        {
                            DottedPathVisibility = Visibility.Hidden;
                            PathVisibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        DottedPathVisibility = Visibility.Hidden;
                        PathVisibility = Visibility.Visible;
                    }
                }
                if (tempCon.Source.ParentDesignerItem.itemType == "OffpageConnector")
                {
                    if (tempCon.Source.ParentDesignerItem.offscreenBlock != null)
                    {
                        if ((tempCon.Source.ParentDesignerItem.offscreenBlock.SourceBlock != null))
                        {
                            if (tempCon.Source.ParentDesignerItem.offscreenBlock.SourceBlock.valType == "Bit")
                            {
                                DottedPathVisibility = Visibility.Visible;
                                PathVisibility = Visibility.Hidden;
                            }
                            else
                            {
                                DottedPathVisibility = Visibility.Hidden;
                                PathVisibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        DottedPathVisibility = Visibility.Hidden;
                        PathVisibility = Visibility.Visible;
                    }
                }
                // A Block at the ancestor's source uses that ancestor connection's Input type.
                // Without an Input the pattern is left as it was.
                if ((tempCon.Source.ParentDesignerItem.itemType == "Block") && (tempCon.Input != null))
                {
                if (tempCon.Input.ValueType == "Bit")
                {
                    DottedPathVisibility = Visibility.Visible;
                    PathVisibility = Visibility.Hidden;
                }
                else
                {
                    DottedPathVisibility = Visibility.Hidden;
                    PathVisibility = Visibility.Visible;
                }
                }

            }
            // Runs after every pattern decision, so branch-origin styling is applied on each
            // anchor update.
            setBranchOriginGraphic();
        }

        /// <summary>
        /// Edits the Orgin port output displays of branching points of a signal
        /// </summary>
        private void setBranchOriginGraphic()
        {
            // A connection starting at a branch connector hides its output label and shows a
            // circle at its start. Other sources keep their current symbol and label.
            if (Source.ParentDesignerItem == null)
            {
                if (Source.isConnectionConnector)
                {
                    this.OutputShortName = "";
                    this.SourceArrowSymbol = ArrowSymbol.CircleIndicator;
                } 
            } 
        }
        /// <summary>
        /// Update the angle in which to display the label on the connection based on the angle its source connector
        /// </summary>
        private void UpdateLabelAngles()
        {
            // Orientations other than those tested leave the previous angles in place. Source and
            // sink use opposite signs for Top and Bottom.
            if ((Source.Orientation == ConnectorOrientation.Left) || (Source.Orientation == ConnectorOrientation.Right))
            {
                SourceAngle = 0;
            }
            if (Source.Orientation == ConnectorOrientation.Top)
            {
                SourceAngle = -90;
            }
            if (Source.Orientation == ConnectorOrientation.Bottom)
            {
                SourceAngle = 90;
            }


            if ((Sink.Orientation == ConnectorOrientation.Left) || (Sink.Orientation == ConnectorOrientation.Right))
            {
                SinkAngle = 0;
            }
            if (Sink.Orientation == ConnectorOrientation.Top)
            {
                SinkAngle = 90;
            }
            if (Sink.Orientation == ConnectorOrientation.Bottom)
            {
                SinkAngle = -90;
            }
        }

        /// <summary>
        /// Shows the adorner when the connection is selected.
        /// </summary>
        private void ShowAdorner()
        {
            // The adorner is built once, and only when an adorner layer exists above this control.
            // Later selections reuse it.
            if (connectionAdorner == null)
            {
                var designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    connectionAdorner = new ConnectionAdorner(designer, this);
                    adornerLayer.Add(connectionAdorner);
                }
            }
            connectionAdorner.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the adorner when the connection is unselected.
        /// </summary>
        internal void HideAdorner()
        {
            // Hides without removing, so the next selection reuses the same adorner.
            if (connectionAdorner != null)
            {
                connectionAdorner.Visibility = Visibility.Hidden;
            }
        }

        public Connector getBranchConnector()
        {
            Control ctrl;
            Connector result = null;
            // Returns null before a template is applied. Otherwise it performs the same decorator
            // lookup as OnApplyTemplate.
            if (Template != null)
            {
                ctrl = Template.FindName("PART_ConnectorDec", this) as Control;
                ctrl.ApplyTemplate();

                result = ctrl.Template.FindName("BranchConnector", ctrl) as Connector;
            }
            return result;
        }

        /// <summary>
        /// Removes this connection from the canvas.
        /// </summary>
        public void unloadConnection()
        {
            // First unloads every connection branching off this one, recursively, and removes each
            // from its canvas. They are copied to a list because each child's unload removes it
            // from bcon.Connections, which would break the enumeration.
            if (Template != null)
            {
                Control ctrl;
                ctrl = Template.FindName("PART_ConnectorDec", this) as Control;
                ctrl.ApplyTemplate();

                Connector bcon = ctrl.Template.FindName("BranchConnector", ctrl) as Connector;
                if (bcon.Connections.Count > 0)
                {
                    List<Connection> collection = new List<Connection>();
                    foreach (Connection con in bcon.Connections)
                    {
                        collection.Add(con);
                    }
                    foreach (Connection con in collection)
                    {
                        con.unloadConnection();

                        if (con.Parent != null)
                        {
                            ((DesignerCanvas)con.Parent).Children.Remove(con);
                        }
                    }
                }
            }

            // Detachment happens only when Source is set, so a connection built from points skips
            // it.
            if (Source != null)
            {
                if (connectionsource1 != null && connectionsource1.Connections.Contains(this))
                {
                    connectionsource1.Connections.Remove(this);
                }

                if (connectionsink1 != null && connectionsink1.Connections.Contains(this))
                {
                    connectionsink1.Connections.Remove(this);
                }

                if (source != null && source.Connections.Contains(this))
                {
                    source.Connections.Remove(this);
                }

                if (sink != null)
                {
                    // A DataTagFlag or AlarmTagFlag sink registered with an offscreen block is
                    // removed from that block, and its data tag or alarm tag is marked
                    // non-offpageable. This needs the sink's ParentDesignerItem.
                    if (sink.ParentDesignerItem.itemType == "DataTagFlag")
                    {
                        if (sink.ParentDesignerItem.offscreenBlock != null)
                        {
                            sink.ParentDesignerItem.offscreenBlock.removeItem(sink.ParentDesignerItem);
                            sink.ParentDesignerItem.dt.Offpageable = false;
                        }
                    }
                    if (sink.ParentDesignerItem.itemType == "AlarmTagFlag")
                    {
                        if (sink.ParentDesignerItem.offscreenBlock != null)
                        {
                            sink.ParentDesignerItem.offscreenBlock.removeItem(sink.ParentDesignerItem);
                            sink.ParentDesignerItem.at.Offpageable = false;

                        }
                    }
                    if (sink.Connections.Contains(this))
                    {
                        sink.Connections.Remove(this);
                    }
                }
                // Clearing through the setters also unsubscribes the position handlers. The list
                // entries were already removed above, and the reroute these setters trigger
                // returns at once because an end is null.
                ConnectionSource1 = null;
                ConnectionSink1 = null;
                Source = null;
                Sink = null;


                // The adorner is removed from its layer and the reference cleared. If no layer is
                // found, the reference is kept.
                if (connectionAdorner != null)
                {
                    DesignerCanvas parent = VisualTreeHelper.GetParent(this) as DesignerCanvas;
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                    if (adornerLayer != null)
                    {
                        adornerLayer.Remove(connectionAdorner);
                        connectionAdorner = null;
                    }
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // The event is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }

}
